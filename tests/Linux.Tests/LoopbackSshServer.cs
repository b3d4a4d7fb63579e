using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Test fixture: a throw-away OpenSSH server (/usr/sbin/sshd, run as root) on a free loopback port,
/// with its own host key, a client key in PEM form and a password login for a local test user
/// (created when missing; with passwordless sudo when asked). Dispose stops the server.
/// </summary>
public sealed class LoopbackSshServer : IDisposable
{
	private readonly string m_dir;
	private readonly string m_sudoersFile;
	private readonly StringBuilder m_log = new StringBuilder();
	private Process m_sshd;

	/// <summary>A server for the test user without sudo and with an unprotected key (usable as an xunit fixture).</summary>
	public LoopbackSshServer() : this(false)
	{
	}

	/// <summary>Internal so that xunit sees one public constructor; callers in the linking test assembly use it directly.</summary>
	internal LoopbackSshServer(bool sudo, string keyPassphrase = "", string userName = "belvezatest")
	{
		UserName = userName;
		Password = "Bz-test-4711";
		m_dir = Path.Combine(Path.GetTempPath(), "sshd-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(m_dir);
		Directory.CreateDirectory("/run/sshd");
		PrivateKeyFile = Path.Combine(m_dir, "id_rsa");
		var hostKey = Path.Combine(m_dir, "host_key");
		var authorizedKeys = Path.Combine(m_dir, "authorized_keys");
		Run("ssh-keygen", "-q -t ed25519 -N \"\" -f " + hostKey);
		Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"" + keyPassphrase + "\" -f " + PrivateKeyFile);
		File.Copy(PrivateKeyFile + ".pub", authorizedKeys);
		Run("chmod", "755 " + m_dir);
		Run("chmod", "644 " + authorizedKeys);
		// Other test assemblies may set up the same user at the same moment (passwd locks): retry.
		for (var i = 0; Run("id", "-u " + userName, null, false) != 0; i++)
		{
			Run("useradd", "-m -s /bin/bash " + userName, null, i > 20);
			Thread.Sleep(100);
		}
		for (var i = 0; Run("chpasswd", "", userName + ":" + Password + "\n", i > 20) != 0; i++)
			Thread.Sleep(100);
		if (sudo)
		{
			var file = "/etc/sudoers.d/" + userName;
			if (!File.Exists(file))
			{
				File.WriteAllText(file, userName + " ALL=(ALL) NOPASSWD:ALL\n");
				Run("chmod", "440 " + file);
				m_sudoersFile = file;
			}
		}

		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		var config = Path.Combine(m_dir, "sshd_config");
		File.WriteAllText(config, "Port " + Port + "\nListenAddress 127.0.0.1\nHostKey " + hostKey
			+ "\nAuthorizedKeysFile " + authorizedKeys + "\nPidFile " + Path.Combine(m_dir, "sshd.pid")
			+ "\nStrictModes no\nUsePAM no\nPasswordAuthentication yes\nPubkeyAuthentication yes\n"
			+ "KbdInteractiveAuthentication no\nSubsystem sftp internal-sftp\n");

		var psi = new ProcessStartInfo("/usr/sbin/sshd", "-D -e -f " + config) { UseShellExecute = false, RedirectStandardError = true };
		m_sshd = Process.Start(psi);
		m_sshd.ErrorDataReceived += (s, e) => { lock (m_log) m_log.AppendLine(e.Data); };
		m_sshd.BeginErrorReadLine();
		for (var i = 0; ; i++)
		{
			try
			{
				using (var client = new TcpClient())
				{
					client.Connect(IPAddress.Loopback, Port);
					break;
				}
			}
			catch (SocketException)
			{
				if (m_sshd.HasExited || i > 100)
				{
					Dispose();
					throw new InvalidOperationException("sshd did not start: " + Log);
				}
				Thread.Sleep(100);
			}
		}
	}

	public int Port { get; private set; }
	public string UserName { get; private set; }
	public string Password { get; private set; }
	/// <summary>The client key (RSA, PEM) whose public half is authorized for UserName.</summary>
	public string PrivateKeyFile { get; private set; }
	/// <summary>What sshd wrote to stderr so far.</summary>
	public string Log
	{
		get { lock (m_log) return m_log.ToString(); }
	}

	private static int Run(string file, string args, string input = null, bool check = true)
	{
		var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = input != null, RedirectStandardOutput = true, RedirectStandardError = true };
		using (var p = Process.Start(psi))
		{
			if (input != null)
			{
				p.StandardInput.Write(input);
				p.StandardInput.Close();
			}
			var err = p.StandardError.ReadToEndAsync();
			p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			if (check && p.ExitCode != 0)
				throw new InvalidOperationException(file + " " + args + " failed: " + err.Result);
			return p.ExitCode;
		}
	}

	public void Dispose()
	{
		if (m_sshd != null)
		{
			try
			{
				if (!m_sshd.HasExited)
					m_sshd.Kill();
				m_sshd.WaitForExit(5000);
			}
			catch (InvalidOperationException)
			{
			}
			m_sshd.Dispose();
			m_sshd = null;
		}
		if (m_sudoersFile != null)
			File.Delete(m_sudoersFile);
		try
		{
			Directory.Delete(m_dir, true);
		}
		catch (IOException)
		{
		}
	}
}
