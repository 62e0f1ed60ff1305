/*
 * Keeps an in-memory list of entries pairing a location with a path and an id. Lookups return the
 * path of the first entry whose location matches exactly, or null if none does.
 */
using System.Collections.Generic;
using SyleRex.TG.Config;
using SyleRex.TG.Mediator.Config;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Config
{
	public class FileDataManager
	{
		private List<FilePathData> files = new List<FilePathData>();

		public FileDataManager()
		{
			
		}

		public void AddFile(string location, string path, int Id = 0)
		{
			files.Add(new FilePathData(location, path, Id));
		}

		public virtual string GetFile(string location)
		{
			foreach (var file in files)
			{
				if (file.Location == location)
				{
					return file.Path;
				}
			}
			return null;
		}

		public void RemoveFile(string location)
		{
			// Walks backwards so removing an entry does not shift the unvisited indexes, which
			// lets every entry with this location be removed, not just the first.
			for (var i = files.Count - 1; i >=0; i--)
			{
				var item = files[i];
				if (item.Location == location)
				{
					files.Remove(item);
				}
			}
		}

		public void Clear()
		{
			files.Clear();
		}
	}
}
