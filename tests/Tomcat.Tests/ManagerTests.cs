/*
 * Tests a Tomcat text-manager client against a local HTTP server that answers a Basic-auth check
 * and then serves fixed serverinfo and list replies. Each test builds a client from the server's
 * base URL and credentials, calls one method, and checks the parsed result or the 401 error.
 */
using System.Linq;
using System.Net;
using Belveza.Management.Tomcat;
using Xunit;

namespace Tomcat.Tests
{
	public class ManagerTests : System.IDisposable
	{
		private readonly LoopbackHttpServer m_http = new LoopbackHttpServer(ctx =>
		{
			// The challenge is answered here, not by the listener's Basic scheme: with that scheme a run once timed out on Mono.
			if (ctx.Request.Headers["Authorization"] != "Basic " + System.Convert.ToBase64String(LoopbackHttpServer.Text("script:pw:1")))
			{
				// A missing or mismatched header gets a 401 with a Basic challenge and no body.
				ctx.Response.StatusCode = 401;
				ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"Tomcat Manager Application\"");
				return null;
			}
			switch (ctx.Request.Url.AbsolutePath)
			{
				case "/manager/text/serverinfo":
					// The single \r\n after the version line checks that the parser drops the
					// carriage return, since the test expects the bare version string.
					return LoopbackHttpServer.Text("OK - Server info\nTomcat Version: Apache Tomcat/9.0.65\r\nOS Name: Linux\nOS Version: 6.1\nOS Architecture: aarch64\nJVM Version: 17.0.21+9\nJVM Vendor: Debian\n");
				case "/manager/text/list":
					// After the OK header, each line is colon-separated with the context path
					// first, the field the test reads as the name.
					return LoopbackHttpServer.Text("OK - Listed applications for virtual host [localhost]\n/:running:0:ROOT\n/manager:running:1:manager\n/app:stopped:0:app\n");
			}
			ctx.Response.StatusCode = 404;
			return null;
		});

		public void Dispose()
		{
			m_http.Dispose();
		}

		[Fact]
		public void GetServerInfo_ParsesTheServerInfoText()
		{
			// Trimming the trailing slash here, but not in the other tests, covers base URLs both
			// with and without one.
			var info = new TomcatTextManager(m_http.BaseUrl.TrimEnd('/'), "script", "pw:1").GetServerInfo();
			Assert.Equal("Apache Tomcat/9.0.65", info.Version);
			Assert.Equal("Linux", info.OSName);
			Assert.Equal("aarch64", info.OSArchitecture);
			Assert.Equal("17.0.21+9", info.JVMVersion);
			Assert.Equal("Debian", info.JVMVendor);
		}

		[Fact]
		public void GetWebappList_ListsContextPaths()
		{
			var manager = new TomcatTextManager(m_http.BaseUrl, "script", "pw:1");
			var apps = manager.GetWebappList();
			Assert.Equal(new[] { "/", "/manager", "/app" }, apps.Select(a => a.Name));
			Assert.Same(manager, apps[0].Manager);
			// Shown in a list by host and port, or as given when the address has no scheme.
			Assert.Equal("tomcat.example.org", new TomcatConnectionInfo("tomcat.example.org", "script", "pw:1").ToString());
		}

		[Fact]
		public void GetWebappList_WrongPassword_Throws401()
		{
			var ex = Assert.Throws<WebException>(() => new TomcatTextManager(m_http.BaseUrl, "script", "wrong").GetWebappList());
			// The 401 arrives as a WebException, so the status is read from its response.
			Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);
		}
	}
}
