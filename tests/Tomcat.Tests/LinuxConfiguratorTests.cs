/*
 * Installs Tomcat on this machine with TomcatLinuxConfigurator, through a LoopbackSshServer and
 * from a tarball served by LoopbackHttpServer. It then starts the installed init script and checks
 * the result. Run executes local commands and returns their trimmed standard output. The finally
 * block removes the install, the work folder, and the service user and group.
 */
using System;
using System.Diagnostics;
using System.IO;
using Belveza.Management.Tomcat;
using Xunit;

namespace Tomcat.Tests
{
	public class LinuxConfiguratorTests
	{
		private static string Run(string file, string args)
		{
			var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var p = Process.Start(psi))
			{
				var output = p.StandardOutput.ReadToEnd();
				// Standard error is read and discarded.
				p.StandardError.ReadToEnd();
				p.WaitForExit();
				return output.Trim();
			}
		}

		[Fact]
		public void CreateServiceAndDownload_OverSsh_InstallAWorkingInitScript()
		{
			var work = Path.Combine(Path.GetTempPath(), "tomcat-src-" + Guid.NewGuid().ToString("N"));
			var bin = Path.Combine(work, "apache-tomcat-9.0.0", "bin");
			Directory.CreateDirectory(bin);
			Directory.CreateDirectory(Path.Combine(work, "apache-tomcat-9.0.0", "logs"));
			// The fake startup.sh writes JAVA_HOME and the running user to logs/started, which the
			// final assertion reads.
			File.WriteAllText(Path.Combine(bin, "startup.sh"), "#!/bin/sh\necho \"$JAVA_HOME $(id -un)\" > \"$CATALINA_HOME/logs/started\"\n");
			Run("chmod", "+x " + Path.Combine(bin, "startup.sh"));
			Run("tar", "-czf " + work + "/tomcat.tgz -C " + work + " apache-tomcat-9.0.0");
			var options = new TomcatOptions
			{
				ServiceName = "bztomcat-test", ServiceUserName = "bztomcat", HomePath = "/opt/bztomcat-" + Guid.NewGuid().ToString("N"),
				JvmPath = "auto", ComputerName = "127.0.0.1"
			};
			try
			{
				using (var ssh = new LoopbackSshServer(true))
				using (var http = new LoopbackHttpServer(ctx => File.ReadAllBytes(work + "/tomcat.tgz")))
				using (var configurator = new TomcatLinuxConfigurator(options))
				{
					// The SSH port and login are known only once the server runs, so they are
					// filled in here.
					options.ComputerPort = ssh.Port;
					options.ComputerUserName = ssh.UserName;
					options.ComputerPassword = ssh.Password;
					options.DownloadURL = http.BaseUrl + "tomcat.tgz";
					Assert.False(configurator.ServiceExists());

					configurator.CreateService();
					configurator.Download();

					Assert.True(configurator.ServiceExists());
				}
				Assert.Equal("bztomcat", Run("stat", "-c %U " + options.HomePath + "/bin/startup.sh"));
				Run("/etc/init.d/bztomcat-test", "start");
				// The expected JAVA_HOME is the grandparent of the resolved java binary, that is,
				// the folder above its bin.
				var javaHome = Path.GetDirectoryName(Path.GetDirectoryName(Run("readlink", "-f /usr/bin/java")));
				Assert.Equal(javaHome + " bztomcat", File.ReadAllText(options.HomePath + "/logs/started").Trim());
			}
			finally
			{
				// Runs even after a failed assertion, so each test run cleans up what it
				// installed.
				Run("rm", "-rf /tmp/tomcat /etc/init.d/bztomcat-test " + options.HomePath + " " + work);
				Run("userdel", "bztomcat");
				Run("groupdel", "bztomcat");
			}
		}
	}
}
