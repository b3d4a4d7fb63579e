/*
 * Exercises the profile, shell-handler, install-check and script-call helpers against real
 * registry keys. Clear wipes the client keys and test ProgIds both in the constructor and in
 * Dispose, so each test starts empty whatever an earlier run left behind. Profiles are stored as
 * numbered value pairs nameN and archiveN in Java preferences encoding, either under the
 * current-user key or, for machine profiles, under the local-machine keys. The tests cover index
 * allocation, lookup by name or number, .reg export and the escape format. The last test reads the
 * client's socket port from the registry and answers two script calls with a local HttpListener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Belveza.Management.ELO;
using Microsoft.Win32;
using Xunit;

namespace ELO.Tests
{
	/// <summary>
	/// Jobs on the (file-backed Mono) registry; ELO.runsettings points it into the test output folder.
	/// </summary>
	public class RegistryTests : IDisposable
	{
		/// <summary>
		/// These are the Java preferences keys of the client. The Wow6432Node variant is a separate
		/// machine location from the plain LocalMachine key.
		/// </summary>
		private const string ClientKey = @"SOFTWARE\JavaSoft\Prefs\ELO Digital Office\eloenterprise";
		private const string ClientKey32 = @"SOFTWARE\Wow6432Node\JavaSoft\Prefs\ELO Digital Office\eloenterprise";
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "elo-tests-" + Guid.NewGuid().ToString("N"));

		public RegistryTests()
		{
			// Never run against the user's own registry.
			Assert.Equal("registry-home", Environment.GetEnvironmentVariable("HOME"));
			// Clear also runs here so that keys left by an aborted earlier run cannot leak into
			// this test.
			Directory.CreateDirectory(m_dir);
			Clear();
		}

		public void Dispose()
		{
			Clear();
			Directory.Delete(m_dir, true);
		}

		private static void Clear()
		{
			// Passing false means a missing key is not an error, so Clear also works on an empty
			// registry.
			Registry.CurrentUser.DeleteSubKeyTree(ClientKey, false);
			Registry.LocalMachine.DeleteSubKeyTree(ClientKey, false);
			Registry.LocalMachine.DeleteSubKeyTree(ClientKey32, false);
			Registry.ClassesRoot.DeleteSubKeyTree("elotest", false);
			Registry.ClassesRoot.DeleteSubKeyTree(JavaClientGlobals.ProgId, false);
		}

		private static JavaClientProfile Profile(string name, string url, bool user = true)
		{
			return new JavaClientProfile { Name = name, IndexServerURL = url, IsUserProfile = user };
		}

		[Fact]
		public void Profiles_SetGetUpdateRemove()
		{
			JavaClientProfile.RemoveProfiles(null, false);
			JavaClientProfile.SetProfile(Profile("Test Archive", "http://elo:9090/ix-Archiv/ix"));
			JavaClientProfile.SetProfile(Profile("Second", "https://elo2/ix-B/ix"));
			JavaClientProfile.SetProfile(Profile("Machine", "http://elo3/ix-C/ix", false));
			using (var key = Registry.CurrentUser.OpenSubKey(ClientKey))
			{
				// In the Java preferences encoding an uppercase letter is prefixed with '/' and
				// each '/' is stored as '\'. So Test Archive becomes /Test /Archive, and the URL's
				// slashes turn into backslashes.
				Assert.Equal(@"/Test /Archive", key.GetValue("name1"));
				Assert.Equal(@"http:\\elo:9090\ix-/Archiv\ix", key.GetValue("archive1"));
			}

			JavaClientProfile[] profiles = JavaClientProfile.GetProfiles();
			Assert.Equal(new[] { "Test Archive", "Second", "Machine" }, profiles.Select(p => p.Name));
			Assert.Equal(new[] { true, true, false }, profiles.Select(p => p.IsUserProfile));
			// Indexes are 1-based and follow creation order within a key, so the second user
			// profile has index 2.
			Assert.Equal(2, profiles[1].Index);
			// Lookup by name ignores case.
			JavaClientProfile second = JavaClientProfile.GetProfile("second");
			Assert.Equal("https://elo2/ix-B/ix", second.IndexServerURL);
			// The web client URL comes from the index server URL: the ix-B segment becomes web-B
			// and the trailing /ix is dropped.
			Assert.Equal("https://elo2/web-B", second.GetWebClientURL());

			// An extra alternate2 value is placed beside profile 2 first. The update then replaces
			// profile Second, found case-insensitively from SECOND, and no fourth profile is
			// added.
			using (var key = Registry.CurrentUser.OpenSubKey(ClientKey, true))
				key.SetValue("alternate2", JavaClientProfile.EncodeJavaRegString("https://elo2.example.org/ix-B/ix"));
			JavaClientProfile.SetProfile(Profile("SECOND", "https://elo2/ix-New/ix"), true);
			Assert.Equal("https://elo2/ix-New/ix", JavaClientProfile.GetProfile("Second").IndexServerURL);
			Assert.Equal(3, JavaClientProfile.GetProfiles().Length);

			// Profiles can be removed by their index given as a string or by name, and the call
			// with no arguments removes all that remain.
			JavaClientProfile.RemoveProfiles(new[] { "2" });
			JavaClientProfile.RemoveProfiles(new[] { "Machine" }, false);
			Assert.Equal(new[] { "Test Archive" }, JavaClientProfile.GetProfiles().Select(p => p.Name));
			JavaClientProfile.RemoveProfiles();
			Assert.Empty(JavaClientProfile.GetProfiles());
		}

		[Fact]
		public void Profiles_NewProfileTakesLowestFreeIndexAndEmptyValuesAreRejected()
		{
			// A held index 1 and B index 2 before A is removed. C is then given index 2 and listed
			// after B.
			JavaClientProfile.SetProfile(Profile("A", "http://a/ix-A/ix"));
			JavaClientProfile.SetProfile(Profile("B", "http://b/ix-B/ix"));
			JavaClientProfile.RemoveProfiles(new[] { "A" });
			Assert.Equal(new[] { "B" }, JavaClientProfile.GetProfiles().Select(p => p.Name));
			JavaClientProfile c = Profile("C", "http://c/ix-C/ix");
			JavaClientProfile.SetProfile(c);
			Assert.Equal(2, c.Index);
			Assert.Equal(new[] { "B", "C" }, JavaClientProfile.GetProfiles().Select(p => p.Name));

			// An empty name or a null index server URL is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => JavaClientProfile.SetProfile(Profile("", "http://x")));
			Assert.Throws<ArgumentException>(() => JavaClientProfile.SetProfile(Profile("X", null)));
		}

		[Fact]
		public void Profiles_32BitMachineKeyIsApartAndTheFirstOfEqualNamesIsFound()
		{
			// A machine profile already sits at index 1 in the 32-bit key. A new machine profile
			// still gets index 1 because it is written to the other machine key.
			using (var key = Registry.LocalMachine.CreateSubKey(ClientKey32))
			{
				key.SetValue("name1", JavaClientProfile.EncodeJavaRegString("Old"));
				key.SetValue("archive1", JavaClientProfile.EncodeJavaRegString("http://old/ix-Old/ix"));
			}
			JavaClientProfile machine = Profile("New", "http://new/ix-New/ix", false);
			JavaClientProfile.SetProfile(machine);
			Assert.Equal(1, machine.Index);

			// Listing goes user key, then the 64-bit machine key, then the 32-bit one. With two
			// profiles named Old, GetProfile returns the user one, the first in that order.
			JavaClientProfile.SetProfile(Profile("Old", "http://user/ix-Old/ix"));
			Assert.Equal(new[] { "Old", "New", "Old" }, JavaClientProfile.GetProfiles().Select(p => p.Name));
			Assert.Equal("http://user/ix-Old/ix", JavaClientProfile.GetProfile("old").IndexServerURL);
		}

		[Fact]
		public void JavaRegStrings_DecodeEscapes()
		{
			Assert.Equal("Ab/c", JavaClientProfile.DecodeJavaRegString(JavaClientProfile.EncodeJavaRegString("Ab/c")));
			Assert.Equal("Käse", JavaClientProfile.DecodeJavaRegString("/K/u00e4se"));
		}

		[Fact]
		public void ExportProfiles_WritesUnicodeRegFiles()
		{
			JavaClientProfile.SetProfile(Profile("Prod", "http://elo/ix-Prod/ix"));
			JavaClientProfile.ExportProfiles(m_dir);

			// There is one file per profile, named javaClient_ plus the profile name, written as
			// UTF-16. In reg syntax backslashes are doubled, so the stored http:\\elo appears as
			// http:\\\\elo.
			string text = File.ReadAllText(Path.Combine(m_dir, "javaClient_Prod.reg"), Encoding.Unicode);
			Assert.StartsWith("Windows Registry Editor Version 5.00", text);
			Assert.Contains(@"[HKEY_CURRENT_USER\SOFTWARE\JavaSoft\Prefs\ELO Digital Office\eloenterprise]", text);
			Assert.Contains(@"""name1""=""/Prod""", text);
			Assert.Contains(@"""archive1""=""http:\\\\elo\\ix-/Prod\\ix""", text);

			var sb = new StringBuilder();
			// ExportRegFile on a machine profile appends an HKEY_LOCAL_MACHINE section to the
			// given builder instead of writing a file.
			Profile("M", "http://m/ix-M/ix", false).ExportRegFile(sb);
			Assert.Contains(@"[HKEY_LOCAL_MACHINE\SOFTWARE\", sb.ToString());
			Assert.Contains(@"""name1""=""/M""", sb.ToString());
		}

		[Fact]
		public void ShellHandler_RegisterAndDelete()
		{
			// The handler registers a URL protocol under ClassesRoot. The default value names the
			// handler, an empty URL Protocol value marks the key as a protocol, and the open
			// command passes the URL as %1 to the quoted executable.
			var handler = new ShellHandlerRegistry("elotest", null, "/opt/app/app.exe");
			Assert.False(handler.IsRegistered());
			handler.Register();
			Assert.True(handler.IsRegistered());
			using (var key = Registry.ClassesRoot.OpenSubKey("elotest"))
			{
				Assert.Equal("URL: elotest URL handler", key.GetValue(""));
				Assert.Equal("", key.GetValue("URL Protocol"));
				using (var command = key.OpenSubKey(@"shell\open\command"))
					Assert.Equal("\"/opt/app/app.exe\" \"%1\"", command.GetValue(""));
			}
			handler.Delete();
			Assert.False(handler.IsRegistered());
		}

		[Fact]
		public void GetClientInfo_WithoutVersionChecksProgId()
		{
			// Without the version check, a CLSID under the ProgId is enough to count as installed,
			// even though no client executable is found.
			Assert.False(JavaClientHelper.GetClientInfo(false).IsInstalled);
			using (var key = Registry.ClassesRoot.CreateSubKey(JavaClientGlobals.ProgId + @"\CLSID"))
				key.SetValue("", "{1CC9C4CB-BCF7-422D-AFD5-BF72A7FA5ABE}");
			JavaClientInfo info = JavaClientHelper.GetClientInfo(false);
			Assert.True(info.IsInstalled);
			Assert.Null(info.ClientExe);
			// No LocalServer32 registration: not installed.
			Assert.False(JavaClientHelper.GetClientInfo(true).IsInstalled);
		}

		[Fact]
		public void CallHttpScript_CallsClientOnRegistryPort()
		{
			// No socketserverport value exists yet at this point, and the call throws
			// ArgumentException.
			Assert.Throws<ArgumentException>(() => JavaClientScriptCaller.CallHttpScript("Foo"));

			// Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
			// HttpListener can take that port, and the port is stored where the client's socket
			// port is read from.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			using (var key = Registry.CurrentUser.CreateSubKey(ClientKey))
				key.SetValue("socketserverport", port.ToString());
			var urls = new List<string>();
			using (var listener = new HttpListener())
			{
				listener.Prefixes.Add("http://localhost:" + port + "/");
				listener.Start();
				// The background server answers exactly two requests in arrival order, replying
				// result 0 and then result 1, and records each raw URL.
				Task server = Task.Run(() =>
				{
					for (int i = 0; i < 2; i++)
					{
						HttpListenerContext ctx = listener.GetContext();
						urls.Add(ctx.Request.RawUrl);
						byte[] body = Encoding.UTF8.GetBytes("result " + i);
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				});

				// A name without the http prefix gets it added, and parameters are URL-encoded
				// into the query string, so 1 2 becomes 1%202.
				Assert.Equal("result 0", JavaClientScriptCaller.CallHttpScript("Foo", new Dictionary<string, string> { ["a"] = "1 2" }));
				Assert.Equal("result 1", JavaClientScriptCaller.CallHttpScript("httpBar"));
				// The wait is capped at ten seconds so that a request that never arrives fails the
				// test instead of hanging it.
				Assert.True(server.Wait(10000));
			}
			Assert.Equal(new[] { "/script/httpFoo?a=1%202", "/script/httpBar" }, urls);
		}
	}
}
