using System.IO;

namespace SyleRex.TG.Mediator.Utils
{
	/// <summary>
	/// File and folder steps of the bundle swaps; a missing source is no error.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// A ".json" kept encrypted lies beside as ".json.enc" (BundlePersistenceManager), and counts.
		/// </summary>
		public static bool FileExists(string path)
		{
			return File.Exists(path) || File.Exists(path + ".enc");
		}

		public static void DirectoryDelete(string path)
		{
			if (Directory.Exists(path))
			{
				Directory.Delete(path, true);
			}
		}

		/// <summary>
		/// With replace, a folder already at the target is deleted first.
		/// </summary>
		public static void DirectoryMove(string source, string target, bool replace)
		{
			if (!Directory.Exists(source))
			{
				return;
			}

			if (replace)
			{
				DirectoryDelete(target);
			}
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			Directory.Move(source, target);
		}
	}
}
