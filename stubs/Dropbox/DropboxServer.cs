// Stand-in for the Dropbox service (API v2 content calls files/upload and files/download) as the game's own Dropbox
// wrapper calls it: the files are kept under Application.persistentDataPath/dropbox, so an upload (which overwrites)
// can be downloaded back. The answers are the service's JSON: the file's metadata after an upload, an error_summary
// on failure.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace DropboxService
{
	public static class DropboxServer
	{
		static string Root { get { return Path.Combine(Application.persistentDataPath, "dropbox"); } }

		/// <summary>
		/// Answers one call: apiArg is the call's Dropbox-API-Arg JSON ({"path": ...}), body the uploaded text. A
		/// download answers the file's text. ok is false when the answer is an error.
		/// </summary>
		public static string Call(string endpoint, string apiArg, string body, out bool ok)
		{
			ok = false;
			string path = (string)JObject.Parse(apiArg)["path"];
			if (string.IsNullOrEmpty(path) || path[0] != '/' || path.Contains(".."))
				return Error("path/malformed_path/");
			string local = Path.Combine(Root, path.Substring(1).ToLowerInvariant());
			switch (endpoint)
			{
				case "files/upload":
					Directory.CreateDirectory(Path.GetDirectoryName(local));
					File.WriteAllText(local, body);
					ok = true;
					return JsonConvert.SerializeObject(new JObject
					{
						["name"] = Path.GetFileName(path),
						["path_lower"] = path.ToLowerInvariant(),
						["path_display"] = path,
						["server_modified"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
						["size"] = new FileInfo(local).Length
					});
				case "files/download":
					if (!File.Exists(local))
						return Error("path/not_found/");
					ok = true;
					return File.ReadAllText(local);
				default:
					return Error("unknown_endpoint/");
			}
		}

		static string Error(string summary)
		{
			return JsonConvert.SerializeObject(new JObject { ["error_summary"] = summary });
		}
	}
}
