/*
 * Runs the rsync wrapper against the real /usr/bin/rsync on a temp source tree, and tests the
 * Cygwin path conversion helper. The constructor builds src with a normal subfolder and a
 * $RECYCLE.BIN folder, and Dispose removes the whole temp tree after each test.
 */
using System;
using System.IO;
using Belveza.Net;
using Xunit;

namespace Net.Tests
{
	public class RsyncTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "rsync-tests-" + Guid.NewGuid().ToString("N"));

		public RsyncTests()
		{
			Directory.CreateDirectory(Path.Combine(m_dir, "src", "sub"));
			// The recycle-bin folder is expected to be left out of every sync.
			Directory.CreateDirectory(Path.Combine(m_dir, "src", "$RECYCLE.BIN"));
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		private string Src(string name)
		{
			return Path.Combine(m_dir, "src", name);
		}

		[Fact]
		public void SyncDir_MirrorsFolderAndDeletesRemoved()
		{
			File.WriteAllText(Src("a.txt"), "a");
			File.WriteAllText(Src("sub/b.txt"), "b");
			File.WriteAllText(Src("$RECYCLE.BIN/trash.txt"), "t");
			string dst = Path.Combine(m_dir, "dst");
			var rsync = new RsyncWrapper { BinPath = "/usr/bin/rsync", DeleteRemote = true, LogFileName = Path.Combine(m_dir, "rsync.log") };

			// The trailing slash makes rsync copy the contents of src into dst rather than the src
			// folder itself.
			rsync.SyncDir(Path.Combine(m_dir, "src") + "/", dst);
			Assert.Equal("b", File.ReadAllText(Path.Combine(dst, "sub", "b.txt")));
			Assert.False(Directory.Exists(Path.Combine(dst, "$RECYCLE.BIN")));
			Assert.Contains("a.txt", File.ReadAllText(rsync.LogFileName));

			// After a source file is removed, a second sync with DeleteRemote set removes it from
			// the target as well.
			File.Delete(Src("a.txt"));
			rsync.SyncDir(Path.Combine(m_dir, "src") + "/", dst);
			Assert.False(File.Exists(Path.Combine(dst, "a.txt")));
		}

		[Fact]
		public void SyncDir_ThrowsOnBadArgumentsAndRsyncFailure()
		{
			var rsync = new RsyncWrapper { BinPath = "/usr/bin/rsync", LogFileName = Path.Combine(m_dir, "rsync.log") };
			Assert.Throws<ArgumentException>(() => rsync.SyncDir("", "x"));
			Assert.Throws<ArgumentException>(() => rsync.SyncDir("x", null));
			// A missing source makes rsync fail; the wrapper throws a plain Exception, and rsync's
			// complaint about the path lands in the log file.
			var ex = Assert.Throws<Exception>(() => rsync.SyncDir(Src("missing") + "/", Path.Combine(m_dir, "dst")));
			Assert.StartsWith("Rsync unexpected exit code", ex.Message);
			Assert.Contains("missing", File.ReadAllText(rsync.LogFileName));
		}

		[Fact]
		public void SyncDir_HandsAKeyFileWithSpacesToSshAsOneArgument()
		{
			// An ssh on the PATH that notes its arguments and fails, so rsync stops there.
			string bin = Path.Combine(m_dir, "bin");
			Directory.CreateDirectory(bin);
			File.WriteAllText(Path.Combine(bin, "ssh"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + Path.Combine(m_dir, "ssh-args") + "\nexit 255\n");
			System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "ssh")).WaitForExit();
			// The space in the folder name is the case under test; the fake ssh writes each
			// argument on its own line, so a whole-line match of the key path proves it was passed
			// unsplit.
			string key = Path.Combine(m_dir, "my keys", "id_rsa");
			string path = Environment.GetEnvironmentVariable("PATH");
			// PATH is changed for this process so the rsync child finds the fake ssh first, and it
			// is restored in finally so other tests see the old value.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
			try
			{
				var rsync = new RsyncWrapper { BinPath = "/usr/bin/rsync", HostName = "files.example.org", KeyFileName = key };
				Assert.Throws<Exception>(() => rsync.SyncDir(Src("sub") + "/", "/in"));
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
			Assert.Contains(key, File.ReadAllLines(Path.Combine(m_dir, "ssh-args")));
		}

		[Fact]
		public void CygwinEncodeDir_ConvertsDrivePaths()
		{
			// The drive letter is upper-cased and backslashes become slashes under /cygdrive; a
			// Unix path passes through unchanged.
			Assert.Equal("/cygdrive/C/Data/in", CygwinTools.CygwinEncodeDir(@"c:\Data\in"));
			Assert.Equal("/srv/data", CygwinTools.CygwinEncodeDir("/srv/data"));
			// IsCygwinEnvironment is static state shared by all tests, so it is set back in
			// finally.
			CygwinTools.IsCygwinEnvironment = false;
			try
			{
				Assert.Equal(@"c:\Data\in", CygwinTools.CygwinEncodeDir(@"c:\Data\in"));
			}
			finally
			{
				CygwinTools.IsCygwinEnvironment = true;
			}
		}
	}
}
