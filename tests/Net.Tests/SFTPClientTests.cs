/*
 * Drives both SFTP clients against the loopback sshd, which xunit shares across the tests of this
 * class. Each test instance gets a unique remote folder under /tmp and a local temp folder; since
 * server and tests run on the same machine, the remote side is checked and cleaned with plain file
 * APIs. Settings builds the connection with either the user's password or the raw bytes of the
 * server's private key file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Belveza.Net;
using Xunit;

namespace Net.Tests
{
	public class SFTPClientTests : IClassFixture<LoopbackSshServer>, IDisposable
	{
		private readonly LoopbackSshServer m_server;
		private readonly string m_remoteDir = "/tmp/net-tests-" + Guid.NewGuid().ToString("N");
		private readonly string m_localDir = Path.Combine(Path.GetTempPath(), "net-tests-" + Guid.NewGuid().ToString("N"));

		public SFTPClientTests(LoopbackSshServer server)
		{
			m_server = server;
			Directory.CreateDirectory(m_localDir);
		}

		public void Dispose()
		{
			Directory.Delete(m_localDir, true);
			if (Directory.Exists(m_remoteDir))
				Directory.Delete(m_remoteDir, true);
		}

		private SFTPSettings Settings(bool key = false)
		{
			// With key set the password is null, so only the key can authenticate the login.
			return new SFTPSettings { ServerURL = "sftp://127.0.0.1:" + m_server.Port + "/", UserName = m_server.UserName,
				Password = key ? null : m_server.Password, PrivateKeyFileBytes = key ? File.ReadAllBytes(m_server.PrivateKeyFile) : null, RemoteDir = m_remoteDir };
		}

		private string LocalFile(string name, string text)
		{
			string path = Path.Combine(m_localDir, name);
			File.WriteAllText(path, text);
			return path;
		}

		[Fact]
		public void SFTPClient_PutsListsAndGetsFiles()
		{
			using (var client = new SFTPClient(Settings()))
			{
				client.MakeDir(m_remoteDir);
				// A null remote name keeps the local file name; a given name renames the file on
				// upload.
				client.UploadFile(LocalFile("a.txt", "alpha"), null);
				client.UploadFile(LocalFile("b.txt", "beta"), "renamed.txt");
				Assert.Equal(new[] { "a.txt", "renamed.txt" }, client.GetFileList(m_remoteDir).Cast<string>().OrderBy(n => n));

				client.ChangeDir(m_remoteDir);
				// After ChangeDir, relative names resolve in the remote folder.
				client.UploadStream(new MemoryStream(Encoding.UTF8.GetBytes("gamma")), "c.txt");
				Assert.Equal("gamma", File.ReadAllText(Path.Combine(m_remoteDir, "c.txt")));
				var stm = new MemoryStream();
				client.DownloadFile("renamed.txt", stm);
				Assert.Equal("beta", Encoding.UTF8.GetString(stm.ToArray()));
				string copy = Path.Combine(m_localDir, "copy.txt");
				client.DownloadFile("a.txt", copy);
				Assert.Equal("alpha", File.ReadAllText(copy));
			}
			using (var client = new SFTPClient(Settings()))
			{
				// A new client without ChangeDir, given an absolute path, writes straight to it.
				client.UploadStream(new MemoryStream(Encoding.UTF8.GetBytes("delta")), m_remoteDir + "/d.txt");
			}
			Assert.Equal("delta", File.ReadAllText(Path.Combine(m_remoteDir, "d.txt")));
		}

		[Fact]
		public void SFTPClient_LogsInWithKeyBytes()
		{
			using (var client = new SFTPClient(Settings(true)))
			{
				client.MakeDir(m_remoteDir);
				Assert.Empty(client.GetFileList(m_remoteDir));
			}
		}

		[Fact]
		public void SFTPClient2_UploadsWithOrWithoutTempNameAndReplaces()
		{
			Directory.CreateDirectory(m_remoteDir);
			Directory.CreateDirectory(Path.Combine(m_remoteDir, "sub"));
			// The folders are created locally, so they are handed to the test user before the
			// client writes there; the locked folder made later is not, which makes the upload
			// into it fail.
			Process("chown", "-R " + m_server.UserName + " " + m_remoteDir);
			string local = LocalFile("c.txt", "first");
			using (var client = new SFTPClient2(Settings()))
			{
				client.OpenConnection();
				Assert.False(client.Exists(local));
				// The second upload of the same file must replace the first, and no .tmp name may
				// be left behind.
				client.UploadFile(local);
				File.WriteAllText(local, "second");
				client.UploadFile(local);
				Assert.True(client.Exists(local));
				Assert.False(client.Exists(local + ".tmp"));
				Assert.Equal("second", File.ReadAllText(Path.Combine(m_remoteDir, "c.txt")));

				client.UploadFile(local, m_remoteDir + "/sub", false);
				// With a folder argument, Exists checks for the local file's name in that folder.
				Assert.True(client.Exists(local, m_remoteDir + "/sub"));
				// A folder the user may not write to: the failed upload throws.
				Directory.CreateDirectory(Path.Combine(m_remoteDir, "locked"));
				Assert.ThrowsAny<Exception>(() => client.UploadFile(local, m_remoteDir + "/locked", false));

				var output = new StringWriter();
				TextWriter console = Console.Out;
				// PrintDirList writes to Console, so its output is captured by swapping
				// Console.Out, which is restored in finally.
				Console.SetOut(output);
				try
				{
					client.PrintDirList();
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Contains(m_remoteDir + "/c.txt", output.ToString());
				Assert.Contains(m_remoteDir + "/sub", output.ToString());
			}
		}

		[Fact]
		public void SFTPClient2_ResumesPartialUpload()
		{
			Directory.CreateDirectory(m_remoteDir);
			// 400003 characters, of which the first 123456 already sit on the server as a partial
			// file; the upload must add the rest so that the file equals the full text.
			string text = new string('x', 400000) + "end";
			File.WriteAllText(Path.Combine(m_remoteDir, "big.txt"), text.Substring(0, 123456));
			Process("chown", "-R " + m_server.UserName + " " + m_remoteDir);
			using (var client = new SFTPClient2(Settings()))
			{
				client.OpenConnection();
				client.UploadFileOrResume(LocalFile("big.txt", text));
				// A file with no remote copy goes through the same call as a plain upload.
				client.UploadFileOrResume(LocalFile("new.txt", "new"));
			}
			Assert.Equal(text, File.ReadAllText(Path.Combine(m_remoteDir, "big.txt")));
			Assert.Equal("new", File.ReadAllText(Path.Combine(m_remoteDir, "new.txt")));
		}

		[Fact]
		public void SFTPClient2_UsesPort22ForUrlWithoutPort()
		{
			var settings = Settings();
			// Without a port in the URL the client is expected to use 22; connecting may fail, so
			// only the configured port is checked.
			settings.ServerURL = "sftp://127.0.0.1/";
			using (var client = new SFTPClient2(settings))
			{
				try
				{
					client.OpenConnection();
				}
				catch (Exception)
				{
					// nothing need listen on port 22 here
				}
				Assert.Equal(22, client.InnerClient.ConnectionInfo.Port);
			}
		}

		/// <summary>
		/// Runs a command to completion and fails the test unless it exits with code 0.
		/// </summary>
		private static void Process(string file, string args)
		{
			using (var p = System.Diagnostics.Process.Start(file, args))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}
	}
}
