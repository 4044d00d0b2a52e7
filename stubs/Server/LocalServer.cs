// Stand-in for the game's servers (store options, refunds, news, level content): a small HTTP server on
// 127.0.0.1 that answers a GET with the file of that path under Server/www (the query string is ignored).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public sealed class LocalServer : IDisposable
{
	readonly HttpListener m_Listener = new HttpListener();
	readonly string m_Root;

	/// The address to put in front of a file's path, e.g. Url + "news.xml".
	public string Url { get; private set; }

	public LocalServer() : this(Path.Combine(AppContext.BaseDirectory, "Server", "www")) { }

	public LocalServer(string root)
	{
		m_Root = root;
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port + "/";
		m_Listener.Prefixes.Add(Url);
		m_Listener.Start();
		Task.Run(Serve);
	}

	async Task Serve()
	{
		while (m_Listener.IsListening) {
			HttpListenerContext context;
			try { context = await m_Listener.GetContextAsync(); } catch (Exception) { return; }
			string path = Path.Combine(m_Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
			using (HttpListenerResponse response = context.Response) {
				if (!File.Exists(path)) { response.StatusCode = 404; continue; }
				byte[] body = File.ReadAllBytes(path);
				response.ContentLength64 = body.Length;
				response.OutputStream.Write(body, 0, body.Length);
			}
		}
	}

	public void Dispose() { m_Listener.Close(); }
}
