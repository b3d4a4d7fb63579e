/*
 * Serves HTTP on a free loopback port from a background thread, sending the handler's bytes for
 * each request. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tomcat.Tests
{
	/// <summary>
	/// An HttpListener on a free loopback port answering every request with the handler's result.
	/// </summary>
	public sealed class LoopbackHttpServer : IDisposable
	{
		private readonly HttpListener m_listener = new HttpListener();
		private readonly Thread m_thread;

		public LoopbackHttpServer(Func<HttpListenerContext, byte[]> handler)
		{
			// Port 0 lets the system pick a free port; the probe is then stopped so HttpListener
			// can bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			m_listener.Prefixes.Add(BaseUrl);
			m_listener.Start();
			m_thread = new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext ctx;
					try
					{
						ctx = m_listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					// A null result is sent as an empty body with Content-Length 0.
					byte[] body = handler(ctx) ?? new byte[0];
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
			}) { IsBackground = true };
			m_thread.Start();
		}

		public string BaseUrl { get; private set; }

		public static byte[] Text(string s)
		{
			return Encoding.UTF8.GetBytes(s);
		}

		public void Dispose()
		{
			m_listener.Close();
			// Closing the listener makes GetContext throw, ending the thread; Join waits up to
			// five seconds for it.
			m_thread.Join(5000);
		}
	}
}
