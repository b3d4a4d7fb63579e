/*
 * Tests a remote directory and file client against a small file service that runs on
 * LoopbackHttpServer and keeps its files in m_tree. Service logs each request, rejects any whose
 * Basic credentials differ from m_login, answers GET with a listing and applies POST actions to
 * m_tree. Each test starts a server, drives RemoteDirectory or RemoteFile, then asserts on m_tree,
 * m_requests or the returned objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Belveza.Net.RemoteFileSystem;
using Xunit;

namespace RemoteFileSystem.Tests
{
	public class RemoteFileSystemTests
	{
		/// <summary>
		/// A file service over an in-memory tree (path -> size, null for a directory): GET lists a
		/// directory as "name|type|size|lastmodified", POST ?action=delete/move/copy/size acts on a
		/// file. Every request must carry the Basic credentials m_login.
		/// </summary>
		private readonly Dictionary<string, long?> m_tree = new Dictionary<string, long?>
		{
			["root/docs"] = null,
			["root/a.txt"] = 500,
			["root/docs/b.pdf"] = 7,
			["root/a.txt.20240102030405_500.partial"] = 123,
		};
		/// <summary>
		/// Holds "METHOD path?query" for every request, unauthorized ones included, so a test can
		/// check how the client encoded its URLs.
		/// </summary>
		private readonly List<string> m_requests = new List<string>();
		/// <summary>
		/// xUnit builds a new class instance for each test, so a test may change the accepted login
		/// before starting its server without affecting other tests.
		/// </summary>
		private string m_login = "user:secret";

		private string Service(HttpListenerContext context)
		{
			var request = context.Request;
			m_requests.Add(request.HttpMethod + " " + request.Url.PathAndQuery);
			if (LoopbackHttpServer.BasicCredentials(request) != m_login)
			{
				context.Response.StatusCode = 401;
				return "";
			}
			string path = request.Url.AbsolutePath.Trim('/');
			string action = request.QueryString["action"];
			if (request.HttpMethod == "GET")
			{
				var lines = new List<string> { "lastmodified|name|type|size" };
				// Keeps only direct children. For path "root", the key "root/docs/b.pdf" is
				// skipped because another '/' follows "root/". Directories are listed as type D
				// with size 0.
				foreach (var kv in m_tree.Where(kv => kv.Key.StartsWith(path + "/") && kv.Key.IndexOf('/', path.Length + 1) < 0))
					lines.Add("1704164645000|" + kv.Key.Substring(path.Length + 1) + "|" + (kv.Value == null ? "D|0" : "F|" + kv.Value));
				return string.Join("\n", lines);
			}
			// Actions on a path the tree no longer holds, such as a file already moved away, get
			// 404.
			if (!m_tree.ContainsKey(path))
			{
				context.Response.StatusCode = 404;
				return "";
			}
			string target = request.QueryString["newfile"];
			switch (action)
			{
				case "size":
					// A file answers with its size and a newline, a directory with an empty body;
					// the partial-file test uses both cases.
					return m_tree[path] == null ? "" : m_tree[path] + "\n";
				case "delete":
					m_tree.Remove(path);
					break;
				case "move":
					m_tree[target] = m_tree[path];
					m_tree.Remove(path);
					break;
				case "copy":
					m_tree[target] = m_tree[path];
					break;
			}
			return "";
		}

		private RemoteFSObject[] List(LoopbackHttpServer server, string path = "root")
		{
			return new RemoteDirectory { RemoteURL = server.Url.Replace("http://", "http://user:secret@"), Path = path }.GetChildren();
		}

		[Fact]
		public void GetChildrenListsFilesAndDirectoriesWithTheParentsLogin()
		{
			using (var server = new LoopbackHttpServer(Service))
			{
				var children = List(server).OrderBy(c => c.Name).ToArray();

				Assert.Equal(new[] { "root/a.txt", "root/a.txt.20240102030405_500.partial", "root/docs" }, children.Select(c => c.Path));
				var file = Assert.IsType<RemoteFile>(children[0]);
				Assert.Equal(500, file.Length);
				Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), file.LastModified);
				Assert.Equal(server.Url, file.RemoteURL);
				Assert.Equal("user", file.UserName);
				var dir = Assert.IsType<RemoteDirectory>(children[2]);
				Assert.Equal("root/docs/b.pdf", Assert.Single(dir.GetChildren()).Path);
			}
		}

		[Fact]
		public void EscapedLoginInTheUrlIsSentUnescapedAndRemoved()
		{
			// In the URL below, the '@' and 'ü' appear as %40 and the UTF-8 bytes %C3%BC. The
			// login only matches if the client unescapes them before sending.
			m_login = "anna:p@ss\u00fc";
			using (var server = new LoopbackHttpServer(Service))
			{
				var dir = new RemoteDirectory { RemoteURL = server.Url.Replace("http://", "http://anna:p%40ss%C3%BC@"), Path = "root" };

				Assert.Equal(server.Url, dir.RemoteURL);
				Assert.Equal(3, dir.GetChildren().Length);
			}
		}

		[Fact]
		public void DeleteMoveAndCopyActOnTheRemoteFile()
		{
			using (var server = new LoopbackHttpServer(Service))
			{
				var pdf = (RemoteFile)Assert.Single(List(server, "root/docs"));
				// The target holds a space, '&' and '#'. These reach the service intact only if
				// the client escapes them in the query.
				pdf.CopyTo("root/Q1 & Q2 #3.pdf");
				pdf.MoveTo("root/docs/d.pdf");
				((RemoteFile)List(server).Single(c => c.Name == "a.txt")).Delete();

				Assert.Equal(new long?[] { 7, 7 }, new[] { m_tree["root/Q1 & Q2 #3.pdf"], m_tree["root/docs/d.pdf"] });
				Assert.False(m_tree.ContainsKey("root/a.txt") || m_tree.ContainsKey("root/docs/b.pdf"));
				Assert.Contains("POST /root/docs/b.pdf?action=move&newfile=root%2Fdocs%2Fd.pdf", m_requests);
				Assert.Throws<WebException>(() => pdf.Delete());
			}
		}

		[Fact]
		public void GetUploadedBytesAsksForThePartialFileOfTimeAndLength()
		{
			using (var server = new LoopbackHttpServer(Service))
			{
				var file = (RemoteFile)List(server).Single(c => c.Name == "a.txt");

				Assert.Equal(123, file.GetUploadedBytes());
				m_tree["root/a.txt.20240102030405_500.partial"] = null;
				Assert.Equal(0, file.GetUploadedBytes());
				file.Length = 501;
				// With Length 501 the client asks for a partial name ending in _501. The tree
				// lacks it, so the 404 must surface as WebException.
				Assert.Throws<WebException>(() => file.GetUploadedBytes());
			}
		}
	}
}
