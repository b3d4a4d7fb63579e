using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Test fixture: an HttpListener on a free loopback port that passes each request to a handler;
/// the handler's return value is sent back as UTF-8 text. Dispose stops it.
/// </summary>
public sealed class LoopbackHttpServer : IDisposable
{
	private readonly HttpListener m_listener = new HttpListener();

	public LoopbackHttpServer(Func<HttpListenerContext, string> handler)
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		m_listener.Prefixes.Add(Url);
		m_listener.Start();
		Task.Run(() =>
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = m_listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				string answer;
				try
				{
					answer = handler(context);
				}
				catch (Exception e)
				{
					context.Response.StatusCode = 500;
					answer = e.Message;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "");
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		});
	}

	/// <summary>Base URL, e.g. http://127.0.0.1:40123/</summary>
	public string Url { get; }

	/// <summary>Decoded Basic credentials of a request ("user:password"), or null.</summary>
	public static string BasicCredentials(HttpListenerRequest request)
	{
		string header = request.Headers["Authorization"];
		return header != null && header.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))) : null;
	}

	public void Dispose()
	{
		m_listener.Close();
	}
}
