using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// Unpacks downloaded zip archives (levels, experiment treatments) into a folder, keeping the
/// archive's folder structure.
/// </summary>
public static class ZipExtensions
{
	/// <summary>
	/// With overwrite off, files already there are kept. With clearFolder, the folder's old
	/// contents are deleted first, so only the archive's files remain.
	/// </summary>
	public static void ExtractZipFileSynch(this byte[] data, string outFolder, bool overwrite = true, int bufferSize = 4096, bool clearFolder = false)
	{
		if (clearFolder && Directory.Exists(outFolder))
		{
			Directory.Delete(outFolder, true);
		}
		Directory.CreateDirectory(outFolder);
		var buffer = new byte[bufferSize];
		using (var zip = new ZipInputStream(new MemoryStream(data)))
		{
			ZipEntry entry;
			while ((entry = zip.GetNextEntry()) != null)
			{
				var path = Path.Combine(outFolder, entry.Name);
				if (entry.IsDirectory)
				{
					Directory.CreateDirectory(path);
					continue;
				}
				if (!overwrite && File.Exists(path))
				{
					continue;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var file = File.Create(path))
				{
					StreamUtils.Copy(zip, file, buffer);
				}
			}
		}
	}

	/// <summary>
	/// A coroutine: unpacks on a worker thread and ends when it is done. The first step starts the
	/// work, so stepping it once unpacks in the background.
	/// </summary>
	public static IEnumerator ExtractZipFile(this byte[] data, string outFolder)
	{
		var work = System.Threading.Tasks.Task.Run(() => data.ExtractZipFileSynch(outFolder));
		while (!work.IsCompleted)
		{
			yield return null;
		}
		if (work.IsFaulted)
		{
			throw work.Exception.InnerException;
		}
	}
}
