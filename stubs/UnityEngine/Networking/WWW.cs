// Stand-in for UnityEngine (networking): the old WWW download over .NET HttpClient (file:// URLs read from disk);
// yielding it waits until the download has finished.
using System;
using System.IO;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		volatile bool done;
		byte[] data;

		public WWW(string url)
		{
			Task.Run(async () =>
			{
				try
				{
					var uri = new Uri(url);
					if (uri.IsFile) data = File.ReadAllBytes(uri.LocalPath);
					else
					{
						using (var response = await Networking.UnityWebRequest.Client.GetAsync(uri))
						{
							data = await response.Content.ReadAsByteArrayAsync();
							if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e)
				{
					error = e.GetBaseException().Message;
				}
				done = true;
			});
		}

		public override bool keepWaiting => !done;
		public bool isDone => done;
		public string error { get; private set; }
		public byte[] bytes => data ?? new byte[0];
		public string text => System.Text.Encoding.UTF8.GetString(bytes);

		/// <summary>The downloaded image; a blank 2x2 texture when the data is no image, as the engine gives.</summary>
		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				t.LoadImage(bytes);
				return t;
			}
		}
	}
}
