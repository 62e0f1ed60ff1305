using System;
using DropboxService;
using Newtonsoft.Json;

/// <summary>
/// The level editor's link to the team's Dropbox: uploads a text file to a Dropbox path, overwriting what is there,
/// and downloads one back. Callbacks get the service's answer: the uploaded file's metadata JSON, the downloaded
/// text. A failed call is logged and its callback is not called.
/// </summary>
public static class Dropbox
{
	public static void Upload(string remotePath, string text, Action<string> onUploaded)
	{
		string answer;
		if (Call("files/upload", new { path = remotePath }, text, out answer) && onUploaded != null)
			onUploaded(answer);
	}

	public static void Download(string remotePath, Action<string> onDownloaded)
	{
		string answer;
		if (Call("files/download", new { path = remotePath }, null, out answer) && onDownloaded != null)
			onDownloaded(answer);
	}

	static bool Call(string endpoint, object apiArg, string body, out string answer)
	{
		bool ok;
		answer = DropboxServer.Call(endpoint, JsonConvert.SerializeObject(apiArg), body, out ok);
		if (!ok)
			Log.Error("Dropbox " + endpoint + " failed: " + answer);
		return ok;
	}
}
