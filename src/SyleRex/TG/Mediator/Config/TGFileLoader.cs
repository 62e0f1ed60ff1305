using System;
using System.Collections;
using System.IO;
using SyleRex.TG.Mediator.Utils;
using UnityEngine.Networking;

namespace SyleRex.TG.Mediator.Config
{
	/// <summary>
	/// Downloads SDK files from the CDN ("cfg/manifest.json", "events/events.json" ...) on the main
	/// thread's coroutines.
	/// </summary>
	public static class TGFileLoader
	{
		/// <summary>
		/// The CDN every path is relative to. Runs and tests point it at a local stand-in.
		/// </summary>
		public static string BaseUrl = "https://cdn.example/octopus-pub-prd/YOUR_CONFIG_ID/";

		/// <summary>
		/// Calls back with the bytes, or with an exception on a transport error or a status other
		/// than 200. With a savePath the bytes are written there first.
		/// </summary>
		public static void DownloadBytes(string path, string savePath, Action<byte[], Exception> callback)
		{
			GlobalCoroutiner.StartGlobalCoroutine(Download(path, savePath, callback));
		}

		private static IEnumerator Download(string path, string savePath, Action<byte[], Exception> callback)
		{
			UnityWebRequest request = UnityWebRequest.Get(BaseUrl + path);
			yield return request.Send();
			if (!request.isDone || request.isError || request.responseCode != 200L)
			{
				callback(null, new IOException("TGFileLoader:: " + path + " not loaded (" + request.responseCode + ")"));
				yield break;
			}

			byte[] data = request.downloadHandler.data;
			if (savePath != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(savePath));
				File.WriteAllBytes(savePath, data);
			}
			callback(data, null);
		}
	}
}
