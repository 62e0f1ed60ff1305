using System;
using System.IO;

/// <summary>
/// Dev builds: fetches level files from the team's Dropbox folder ("/obvilia/game/", where the
/// level editor uploads them) into the local levels folder (PathAssistant.BasePath).
/// </summary>
public class DropboxBrowser : MonoService<DropboxBrowser>
{
	public string RemoteFolder = "/obvilia/game/";

	public new static DropboxBrowser Instance
	{
		get
		{
			if (!HasInstance())
				ForceInitialize();
			return MonoService<DropboxBrowser>.Instance;
		}
	}

	/// <summary>Downloads the level "&lt;name&gt;.json" over the local copy, then calls onDownloaded.</summary>
	public void DownloadSingleLevel(string levelName, Action onDownloaded)
	{
		string file = levelName + ".json";
		Dropbox.Download(PathAssistant.Combine(RemoteFolder, file).Replace('\\', '/'), text =>
		{
			string local = PathAssistant.GetAbsolutePath(file);
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			File.WriteAllText(local, text);
			if (onDownloaded != null)
				onDownloaded();
		});
	}
}
