// Stand-in for the game's CDN (https://cdn.example/..., https://levels.example/...): serves the files
// of a folder over plain HTTP on 127.0.0.1, 200 with the bytes or 404.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Cdn
{
	public static class CdnServer
	{
		/// <summary>
		/// Serves folder on a free port until the process ends; returns the base URL,
		/// "http://127.0.0.1:PORT/".
		/// </summary>
		public static string Start(string folder)
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
			var thread = new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ => Serve(client, root));
				}
			});
			thread.IsBackground = true;
			thread.Start();
			return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
		}

		private static void Serve(TcpClient client, string root)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				var reader = new StreamReader(stream, Encoding.ASCII);
				string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
				while (!string.IsNullOrEmpty(reader.ReadLine()))
				{
				}

				string path = request.Length > 1 ? Uri.UnescapeDataString(request[1].Split('?')[0]).TrimStart('/') : string.Empty;
				string file = Path.GetFullPath(Path.Combine(root, path));
				bool found = file.StartsWith(root, StringComparison.Ordinal) && File.Exists(file);
				byte[] body = found ? File.ReadAllBytes(file) : new byte[0];
				byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + (found ? "200 OK" : "404 Not Found") +
					"\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(head, 0, head.Length);
				stream.Write(body, 0, body.Length);
			}
		}
	}
}
