/*
 * Checks that JavaClientRunner.IsClientRunning detects the client by its process executable name.
 * It runs a renamed copy of /bin/sleep for 60 seconds and kills it afterwards. With both flag
 * pairs tried, the running process alone is enough, while the parameterless call also looks at the
 * main window title and so reports false here.
 */
using System;
using System.Diagnostics;
using System.IO;
using Belveza.Management.ELO;
using Xunit;

namespace ELO.Tests
{
	public class JavaClientRunnerTests
	{
		[Fact]
		public void IsClientRunning_FindsClientProcess()
		{
			Assert.False(JavaClientRunner.IsClientRunning(true, false));

			string dir = Path.Combine(Path.GetTempPath(), "elo-runner-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string exe = Path.Combine(dir, "ELOJavaClient");
			// The copy gives the process the client's executable name. Using /bin/sleep means this
			// test needs a Unix-like host.
			File.Copy("/bin/sleep", exe);
			using (Process p = Process.Start(new ProcessStartInfo(exe, "60") { UseShellExecute = false }))
			{
				try
				{
					Assert.True(JavaClientRunner.IsClientRunning(true, false));
					Assert.True(JavaClientRunner.IsClientRunning(false, false));
					// No main window titled "ELO - <profile> (<user>)": not logged in.
					Assert.False(JavaClientRunner.IsClientRunning());
				}
				finally
				{
					// Kill and WaitForExit must run before the folder is deleted, because the
					// running executable lives inside it.
					p.Kill();
					p.WaitForExit();
					Directory.Delete(dir, true);
				}
			}
		}
	}
}
