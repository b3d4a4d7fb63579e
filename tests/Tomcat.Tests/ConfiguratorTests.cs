/*
 * Tests TomcatWindowsConfigurator and related types against a temporary Tomcat home. xUnit creates
 * one instance per test, so the constructor writes fresh conf/server.xml, tomcat-users.xml and
 * context.xml each time, and Dispose deletes the whole home afterwards. Tests call a configuration
 * method, often twice to see whether it adds or updates, then reload the file and query it with
 * Select. Download is checked against a zip served by LoopbackHttpServer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Belveza.Management.Tomcat;
using Xunit;

namespace Tomcat.Tests
{
	public class ConfiguratorTests : IDisposable
	{
		/// <summary>
		/// Baseline server.xml has one Connector on 8080, a UserDatabaseRealm nested in a
		/// LockOutRealm, and one Host with an AccessLogValve.
		/// </summary>
		private const string ServerXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<Server port=""8005"" shutdown=""SHUTDOWN"">
  <Service name=""Catalina"">
    <Connector port=""8080"" protocol=""HTTP/1.1"" connectionTimeout=""20000"" redirectPort=""8443"" />
    <Engine name=""Catalina"" defaultHost=""localhost"">
      <Realm className=""org.apache.catalina.realm.LockOutRealm"">
        <Realm className=""org.apache.catalina.realm.UserDatabaseRealm"" resourceName=""UserDatabase"" />
      </Realm>
      <Host name=""localhost"" appBase=""webapps"">
        <Valve className=""org.apache.catalina.valves.AccessLogValve"" directory=""logs"" />
      </Host>
    </Engine>
  </Service>
</Server>";
		/// <summary>
		/// The users sit in a default namespace, which Select maps to the prefix t.
		/// </summary>
		private const string UsersXml = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<tomcat-users xmlns=""http://tomcat.apache.org/xml"" version=""1.0"">
  <user username=""admin"" password=""old"" roles=""manager-gui,c"" />
</tomcat-users>";

		/// <summary>
		/// A new GUID per instance keeps test homes apart.
		/// </summary>
		private readonly string m_home = Path.Combine(Path.GetTempPath(), "tomcat-" + Guid.NewGuid().ToString("N"));
		private readonly TomcatWindowsConfigurator m_configurator;

		public ConfiguratorTests()
		{
			Directory.CreateDirectory(Path.Combine(m_home, "conf"));
			File.WriteAllText(Conf("server.xml"), ServerXml);
			File.WriteAllText(Conf("tomcat-users.xml"), UsersXml);
			File.WriteAllText(Conf("context.xml"), "<Context><WatchedResource>WEB-INF/web.xml</WatchedResource></Context>");
			m_configurator = new TomcatWindowsConfigurator("Tomcat9", m_home);
		}

		private string Conf(string file)
		{
			return Path.Combine(m_home, "conf", file);
		}

		private XmlElement[] Select(string file, string xpath)
		{
			var doc = new XmlDocument();
			doc.Load(Conf(file));
			var ns = new XmlNamespaceManager(doc.NameTable);
			// XPath 1.0 cannot match elements of a default namespace without a prefix, so queries
			// on tomcat-users.xml use t:.
			ns.AddNamespace("t", "http://tomcat.apache.org/xml");
			return doc.SelectNodes(xpath, ns).Cast<XmlElement>().ToArray();
		}

		private static string Hex(HashAlgorithm algorithm, string text)
		{
			// Gives lowercase hex, two characters per byte, of the hash over the UTF-8 text; for
			// MD5 that is 32 characters.
			return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
		}

		public void Dispose()
		{
			Directory.Delete(m_home, true);
		}

		[Fact]
		public void ConfigureConnector_AddsNewAndMovesExistingPort()
		{
			m_configurator.ConfigureConnector(new TomcatConnector { Port = 8009, Protocol = "AJP/1.3", Secret = "s" });
			m_configurator.ConfigureConnector(new TomcatConnector { Port = 8080, NewPort = 8081, MaxThreads = 50 });

			var connectors = Select("server.xml", "/Server/Service/Connector");
			// NewPort moves the existing 8080 connector in place, so it stays first and the new
			// 8009 connector follows it.
			Assert.Equal(new[] { "8081", "8009" }, connectors.Select(c => c.GetAttribute("port")));
			Assert.Equal("50", connectors[0].GetAttribute("maxThreads"));
			Assert.Equal("AJP/1.3", connectors[1].GetAttribute("protocol"));
			Assert.Equal("s", connectors[1].GetAttribute("secret"));
		}

		[Fact]
		public void ConfigureValve_AddsOnceWithOtherAttributes()
		{
			var valve = new TomcatValve { ClassName = "org.apache.catalina.valves.RemoteAddrValve", AsyncSupported = true };
			valve.OtherAttributes["allow"] = "127\\.0\\.0\\.1";
			m_configurator.ConfigureValve(valve);
			valve.OtherAttributes["allow"] = "10\\..*";
			// Both calls use the same className, so the second updates the first valve and its
			// allow value wins.
			m_configurator.ConfigureValve(valve);

			var valves = Select("server.xml", "/Server/Service/Engine/Host/Valve[@className='org.apache.catalina.valves.RemoteAddrValve']");
			Assert.Single(valves);
			Assert.Equal("true", valves[0].GetAttribute("asyncSupported"));
			Assert.Equal("10\\..*", valves[0].GetAttribute("allow"));
		}

		[Fact]
		public void ConfigureContext_AddsThenUpdatesByPath()
		{
			m_configurator.ConfigureContext("/app", "C:\\apps\\app", true);
			// The same path updates the context: its backslashes come back as forward slashes and
			// the flag as "false".
			m_configurator.ConfigureContext("/app", "D:\\app", false);

			var context = Assert.Single(Select("server.xml", "//Host/Context"));
			Assert.Equal("D:/app", context.GetAttribute("docBase"));
			Assert.Equal("false", context.GetAttribute("crossContext"));
		}

		[Fact]
		public void ConfigureUser_NewUserWithMd5Digest()
		{
			m_configurator.Options.PasswordHashType = PasswordHashType.MD5;
			m_configurator.ConfigureUser("bob", "secret", "manager-script");

			var bob = Assert.Single(Select("tomcat-users.xml", "/t:tomcat-users/t:user[@username='bob']"));
			// MD5 digests are stored as lowercase hex, matching Hex.
			Assert.Equal(Hex(MD5.Create(), "secret"), bob.GetAttribute("password"));
			Assert.Equal("manager-script", bob.GetAttribute("roles"));
		}

		[Fact]
		public void ConfigureUser_ExistingUser_UpdatedInPlace_RolesReplacedOrMerged()
		{
			m_configurator.Options.PasswordHashType = PasswordHashType.SHA256;
			m_configurator.ConfigureUser("admin", "pw", "manager-script,admin-gui");
			var admin = Assert.Single(Select("tomcat-users.xml", "/t:tomcat-users/t:user"));
			Assert.Equal(Hex(SHA256.Create(), "pw"), admin.GetAttribute("password"));
			// Without + or - prefixes, the role list replaces the old one, dropping manager-gui
			// and c.
			Assert.Equal("manager-script,admin-gui", admin.GetAttribute("roles"));

			m_configurator.Options.PasswordHashType = PasswordHashType.None;
			// With no hashing, the password is stored as given. "+x" adds x and "-admin-gui"
			// removes that role, so manager-script stays and x follows it.
			m_configurator.ConfigureUser("admin", "plain", "+x,-admin-gui");
			admin = Assert.Single(Select("tomcat-users.xml", "/t:tomcat-users/t:user"));
			Assert.Equal("plain", admin.GetAttribute("password"));
			Assert.Equal("manager-script,x", admin.GetAttribute("roles"));
		}

		[Fact]
		public void ConfigureAuthDigest_AddsCredentialHandlerThenRemovesAlgorithm()
		{
			m_configurator.ConfigureAuthDigest("SHA256");
			var handler = Assert.Single(Select("server.xml", "//Realm[@className='org.apache.catalina.realm.UserDatabaseRealm']/CredentialHandler"));
			Assert.Equal("org.apache.catalina.realm.MessageDigestCredentialHandler", handler.GetAttribute("className"));
			// The name "SHA256" is written in the form "sha-256".
			Assert.Equal("sha-256", handler.GetAttribute("algorithm"));

			// Passing null removes only the algorithm attribute; the handler element remains.
			m_configurator.ConfigureAuthDigest(null);
			handler = Assert.Single(Select("server.xml", "//CredentialHandler"));
			Assert.False(handler.HasAttribute("algorithm"));
		}

		[Fact]
		public void ConfigureDataSource_AddsThenUpdatesResourceByName()
		{
			// The test data source supplies the defaults the asserts rely on, such as type, auth
			// and maxWait 10.
			var ds = TomcatDataSource.CreateTestDataSource();
			ds.Name = "jdbc/ddi";
			ds.DriverClassName = TomcatDataSource.CONST_DRIVER_SQLSERVER;
			ds.Url = "jdbc:sqlserver://db;databaseName=ddi";
			ds.UserName = "u";
			m_configurator.ConfigureDataSource(ds);
			// The same name updates the Resource, and a null value removes its attribute.
			ds.MaxActive = null;
			ds.Password = "p";
			m_configurator.ConfigureDataSource(ds);

			var resource = Assert.Single(Select("context.xml", "/Context/Resource"));
			Assert.Equal("jdbc/ddi", resource.GetAttribute("name"));
			Assert.Equal("javax.sql.DataSource", resource.GetAttribute("type"));
			Assert.Equal("Container", resource.GetAttribute("auth"));
			Assert.Equal("p", resource.GetAttribute("password"));
			Assert.False(resource.HasAttribute("maxActive"));
			Assert.Equal("10", resource.GetAttribute("maxWait"));
		}

		[Fact]
		public void ConfigureUser_MissingUsersFile_Throws()
		{
			File.Delete(Conf("tomcat-users.xml"));
			// ConfigureUser needs the users file to exist.
			Assert.Throws<FileNotFoundException>(() => m_configurator.ConfigureUser("bob", "pw", "x"));
		}

		[Fact]
		public void Download_UnpacksTheServedZipIntoHomePath()
		{
			var src = Path.Combine(m_home, "src");
			// The archive wraps everything in one apache-tomcat-9.0.0 folder. The assertion
			// expects bin directly under HomePath, so that folder is stripped when unpacking.
			Directory.CreateDirectory(Path.Combine(src, "apache-tomcat-9.0.0", "bin"));
			File.WriteAllText(Path.Combine(src, "apache-tomcat-9.0.0", "bin", "startup.bat"), "rem");
			var zip = Path.Combine(m_home, "tomcat.zip");
			ZipFile.CreateFromDirectory(src, zip);
			// Every request is answered with the zip bytes, whatever the path.
			using (var http = new LoopbackHttpServer(ctx => File.ReadAllBytes(zip)))
			{
				var options = new TomcatOptions { HomePath = Path.Combine(m_home, "installed"), DownloadURL = http.BaseUrl + "tomcat.zip" };
				new TomcatWindowsConfigurator(options).Download();
				Assert.True(File.Exists(Path.Combine(options.HomePath, "bin", "startup.bat")));
			}
		}

		[Fact]
		public void ContextDescriptor_Save_WritesContextWithEnvironment()
		{
			var descriptor = new TomcatContextDescriptor { DocBase = "/srv/app", Path = "/app", UnpackWAR = true };
			// Each Enviroment entry becomes an Environment element typed java.lang.String.
			descriptor.Enviroment.Add(new TomcatContextEnv { Name = "configDir", Value = "/etc/app" });
			var file = Path.Combine(m_home, "app.xml");
			descriptor.Save(file);

			var doc = new XmlDocument();
			doc.Load(file);
			Assert.Equal("/srv/app", doc.DocumentElement.GetAttribute("docBase"));
			Assert.Equal("true", doc.DocumentElement.GetAttribute("unpackWAR"));
			var env = (XmlElement)doc.SelectSingleNode("/Context/Environment");
			Assert.Equal("configDir", env.GetAttribute("name"));
			Assert.Equal("/etc/app", env.GetAttribute("value"));
			Assert.Equal("java.lang.String", env.GetAttribute("type"));
		}

		[Fact]
		public void FromXmlElement_MapsKnownAttributesAndKeepsTheOthers()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Valve className=\"org.apache.catalina.valves.AccessLogValve\" asyncSupported=\"true\" directory=\"logs\" />");
			var valve = TomcatValve.FromXmlElement(doc.DocumentElement);
			Assert.Equal("org.apache.catalina.valves.AccessLogValve", valve.ClassName);
			Assert.True(valve.AsyncSupported);
			// className and asyncSupported map to properties, so directory is the only attribute
			// kept in OtherAttributes.
			Assert.Equal("logs", Assert.Single(valve.OtherAttributes).Value);
		}
	}
}
