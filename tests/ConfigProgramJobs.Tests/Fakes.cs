using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ConfigProgramJobs.Tests
{
    /// <summary>
    /// Test fixture: programs the jobs start (xdg-open, the support tool, eclipse, powershell_ise.exe) as scripts in a
    /// folder put first on PATH; each run writes its arguments and environment, one per line, to NAME.log.
    /// </summary>
    static class FakePrograms
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "cfgjobs_bin_" + Guid.NewGuid().ToString("N"));

        static FakePrograms()
        {
            Directory.CreateDirectory(Dir);
            Environment.SetEnvironmentVariable("PATH", Dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Write("xdg-open");
        }

        /// <summary>Writes the program; returns its path.</summary>
        public static string Write(string name)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, "#!/bin/sh\n{ printf '%s\\n' \"$@\"; tr '\\0' '\\n' < /proc/$$/environ; } > \"$0.tmp\"; mv \"$0.tmp\" \"$0.log\"\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        /// <summary>Forgets earlier runs of the program.</summary>
        public static void Reset(string name)
        {
            File.Delete(Path.Combine(Dir, name + ".log"));
        }

        /// <summary>The lines the program's run wrote (waits for it).</summary>
        public static string[] Run(string name)
        {
            string log = Path.Combine(Dir, name + ".log");
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                Thread.Sleep(100);
            Assert.True(File.Exists(log), name + " was not started");
            return File.ReadAllLines(log);
        }
    }

    /// <summary>
    /// Test fixture: an HttpListener on a free loopback port answering with the bytes the handler returns for a path
    /// (404 for null). Map sends requests for a site's URLs to it instead.
    /// </summary>
    sealed class LoopbackSite : IDisposable
    {
        static int s_port;
        readonly HttpListener m_listener = new HttpListener();

        public LoopbackSite(Func<string, byte[]> handler)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            s_port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add("http://127.0.0.1:" + s_port + "/");
            m_listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    try { c = m_listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] body = handler(c.Request.Url.PathAndQuery);
                    c.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null)
                        c.Response.OutputStream.Write(body, 0, body.Length);
                    c.Response.Close();
                }
            });
        }

        /// <summary>Requests to URLs starting with prefix go to the site started last.</summary>
        public static void Map(string prefix)
        {
            WebRequest.RegisterPrefix(prefix, new Redirect());
        }

        sealed class Redirect : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(new UriBuilder(uri) { Scheme = "http", Host = "127.0.0.1", Port = s_port }.Uri);
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
