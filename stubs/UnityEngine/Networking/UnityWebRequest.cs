// Stand-in for UnityEngine (networking): UnityWebRequest over .NET HttpClient. Send() starts the request on a background task
// and returns an AsyncOperation that is done when the response (or the failure) has arrived.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
		public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
	}

	public class UnityWebRequest : IDisposable
	{
		internal static readonly HttpClient Client = new HttpClient();

		readonly string url;
		readonly HttpMethod method;
		volatile bool done;

		public UnityWebRequest(string url, string method)
		{
			this.url = url;
			this.method = new HttpMethod(method);
		}

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

		public DownloadHandler downloadHandler { get; } = new DownloadHandler();
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone => done;
		// A transport failure; an HTTP status is not an error here (the Unity 5 meaning of isError).
		public bool isError => error != null;

		public AsyncOperation Send()
		{
			var op = new AsyncOperation();
			Task.Run(async () =>
			{
				try
				{
					using (var response = await Client.SendAsync(new HttpRequestMessage(method, url)))
					{
						responseCode = (long)response.StatusCode;
						downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
					}
				}
				catch (Exception e)
				{
					error = e.GetBaseException().Message;
				}
				done = true;
				op.Finish();
			});
			return op;
		}

		public void Dispose() { }
	}
}
