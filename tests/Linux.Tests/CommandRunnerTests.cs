/*
 * Tests of running shell commands over SSH against a loopback server. They cover login by key, by
 * password and by a passphrase-protected key, the ordered output of several commands, and a
 * non-zero exit code turned into an exception. They also cover connecting again after a failed
 * login and a command timeout.
 */
using System;
using Belveza.Management.Linux;
using Xunit;

namespace Linux.Tests
{
	/// <summary>
	/// One server fixture serves all tests of this class.
	/// </summary>
	public class CommandRunnerTests : IClassFixture<LoopbackSshServer>
	{
		private readonly LoopbackSshServer m_server;

		public CommandRunnerTests(LoopbackSshServer server)
		{
			m_server = server;
		}

		/// <summary>
		/// Exactly one of password and key file is set and the other stays null, so each test
		/// exercises a single login method.
		/// </summary>
		private ConnectionInfo Info(bool key)
		{
			return new ConnectionInfo { HostName = "127.0.0.1", Port = m_server.Port, UserName = m_server.UserName,
				Password = key ? null : m_server.Password, PrivateKeyFile = key ? m_server.PrivateKeyFile : null };
		}

		[Fact]
		public void RunCommand_WithKey_ReturnsOutput()
		{
			using (var runner = new CommandRunner(Info(true)))
			{
				// The output comes back unchanged, including the trailing newline.
				Assert.Equal(m_server.UserName + "\n", runner.RunCommand("whoami"));
			}
		}

		[Fact]
		public void RunCommands_WithPassword_ReturnsEachOutputInOrder()
		{
			using (var runner = new CommandRunner(Info(false)))
			{
				Assert.Equal(new[] { "a\n", "b\n" }, runner.RunCommands("echo a", "echo b"));
			}
		}

		[Fact]
		public void RunCommands_NonZeroExit_Throws()
		{
			using (var runner = new CommandRunner(Info(false)))
			{
				var ex = Assert.Throws<Exception>(() => runner.RunCommands("true", "exit 3", "echo never"));
				// The exit code of the failing command ends up in the message of a plain
				// Exception.
				Assert.Equal("Unexpected result code 3", ex.Message);
			}
		}

		[Fact]
		public void RunCommand_WrongPassword_ThrowsAndTheNextCallConnectsAfresh()
		{
			var info = Info(false);
			// The test changes this same ConnectionInfo after the failed login and expects the
			// next call to connect again with the new password.
			info.Password = "wrong";
			using (var runner = new CommandRunner(info))
			{
				Assert.Throws<Renci.SshNet.Common.SshAuthenticationException>(() => runner.RunCommand("true"));
				info.Password = m_server.Password;
				Assert.Equal("ok\n", runner.RunCommand("echo ok"));
			}
		}

		[Fact]
		public void RunCommand_Timeout_Throws()
		{
			// A one-second timeout against a five-second sleep.
			using (var runner = new CommandRunner(Info(true)) { CommandTimeout = TimeSpan.FromSeconds(1) })
			{
				Assert.Throws<Renci.SshNet.Common.SshOperationTimeoutException>(() => runner.RunCommand("sleep 5"));
			}
		}
	}

	/// <summary>
	/// Needs its own server whose key is protected by a passphrase, so it cannot share the class
	/// fixture above; the server is disposed after the test.
	/// </summary>
	public class CommandRunnerKeyPassphraseTests
	{
		[Fact]
		public void RunCommand_WithProtectedKey_UsesPassphrase()
		{
			using (var server = new LoopbackSshServer(false, "key-secret"))
			using (var runner = new CommandRunner(new ConnectionInfo { HostName = "127.0.0.1", Port = server.Port, UserName = server.UserName,
				PrivateKeyFile = server.PrivateKeyFile, PrivateKeyPassword = "key-secret" }))
			{
				Assert.Equal("ok\n", runner.RunCommand("echo ok"));
			}
		}
	}
}
