using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core;
using SyleRex.TG.Mediator.Utils;

namespace SyleRex.TG.Mediator.Config
{
	/// <summary>
	/// A CDN bundle "name/": manifest.json, config.json and the files its manifest lists. Start
	/// compares the served manifest with the local one and, when they differ, downloads the bundle
	/// into the preparing folder, from which the controllers promote it.
	/// </summary>
	public class TGBundle
	{
		public class BundleManifest
		{
			public List<ManifestFile> Files = new List<ManifestFile>();

			public class ManifestFile
			{
				public string Location;
			}
		}

		public event Action<Exception> OnError;

		/// <summary>
		/// true when a new bundle was downloaded, false when the local one is current.
		/// </summary>
		public event Action<bool> OnSuccess;

		private readonly string name;
		private readonly TGBundleType type;

		public TGBundle(string name, int type)
		{
			this.name = name;
			this.type = (TGBundleType)type;
		}

		private string Folder => Path.Combine(TGFilesPaths.PreparingBundlesFolder, name);

		/// <summary>
		/// A null local manifest always downloads.
		/// </summary>
		public void Start(string localManifest)
		{
			TGFileLoader.DownloadBytes(name + "/manifest.json", null, (bytes, exception) =>
			{
				BundleManifest manifest;
				try
				{
					if (exception != null)
					{
						throw exception;
					}

					JToken served = JToken.Parse(Encoding.UTF8.GetString(bytes));
					if (!string.IsNullOrEmpty(localManifest) && JToken.DeepEquals(served, JToken.Parse(localManifest)))
					{
						OnSuccess?.Invoke(false);
						return;
					}
					manifest = served.ToObject<BundleManifest>();
				}
				catch (Exception e)
				{
					OnError?.Invoke(e);
					return;
				}

				FileUtils.DirectoryDelete(Folder);
				GlobalCoroutiner.StartGlobalCoroutine(Download(manifest, bytes));
			});
		}

		private IEnumerator Download(BundleManifest manifest, byte[] manifestBytes)
		{
			foreach (string location in new[] { "config.json" }.Concat(manifest.Files.Select(f => f.Location)))
			{
				Exception failure = null;
				bool done = false;
				TGFileLoader.DownloadBytes(name + "/" + location, Path.Combine(Folder, location), (bytes, exception) =>
				{
					failure = exception;
					done = true;
				});
				while (!done)
				{
					yield return null;
				}

				if (failure != null)
				{
					OnError?.Invoke(failure);
					yield break;
				}
			}

			string config = Path.Combine(Folder, "config.json");
			byte[] data = File.ReadAllBytes(config);
			if (type == TGBundleType.CompressedJSON && data.Length > 1 && data[0] == 0x1f && data[1] == 0x8b)
			{
				using (var output = new MemoryStream())
				{
					using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
					{
						gzip.CopyTo(output);
					}
					File.WriteAllBytes(config, output.ToArray());
				}
			}

			File.WriteAllBytes(Path.Combine(Folder, "manifest.json"), manifestBytes);
			OnSuccess?.Invoke(true);
		}
	}
}
