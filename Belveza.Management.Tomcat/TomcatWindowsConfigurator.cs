/*
 * Edits the XML configuration files of a Tomcat installation on Windows and manages its Windows
 * service. Most configure methods load server.xml through GetServerXmlFile, find or create the
 * target element by XPath, set its attributes and save the document back to the same path.
 * ConfigureDataSource and ConfigureUser do the same with context.xml and tomcat-users.xml, using
 * the same two-step load. CreateService writes the Parameters registry key whose presence
 * ServiceExists checks, and Download unpacks a zip into HomePath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Renci.SshNet;
using Belveza.Management.Linux;
using Belveza.Security;
using Utils = Belveza.Security.Utils;

namespace Belveza.Management.Tomcat
{
	public class TomcatWindowsConfigurator : TomcatConfigurator
	{
		public TomcatWindowsConfigurator(string serviceName) : base(serviceName, null) { }

		public TomcatWindowsConfigurator(string serviceName, string homeDir) : base(serviceName, homeDir) { }

		public TomcatWindowsConfigurator(TomcatOptions options) : base(options) { }

		/// <summary>
		/// Works on the CredentialHandler inside the UserDatabaseRealm of server.xml. An empty
		/// digest removes its algorithm attribute; any other digest sets it, creating a
		/// MessageDigestCredentialHandler child first when none exists.
		/// </summary>
		public void ConfigureAuthDigest(string digest) {
			var res = GetServerXmlFile();
			var realm = (XmlElement) res.doc.SelectSingleNode("//Realm[@className='org.apache.catalina.realm.UserDatabaseRealm']");
			if (realm == null) throw new Exception("Cannot find realm element");
			var credHandler = (XmlElement) realm.SelectSingleNode("CredentialHandler");

			if (string.IsNullOrEmpty(digest)) {
				// Errors here are ignored, so a realm with no CredentialHandler is saved back
				// unchanged.
				try {
					credHandler.Attributes.RemoveNamedItem("algorithm");
				}
				catch (Exception) {
				}
			}
			else {
				// Only "sha256" in any letter case is rewritten, e.g. "SHA256" becomes "sha-256";
				// other values such as "MD5" are written as given.
				if (digest.ToLower() == "sha256") digest = "sha-256";
				if (credHandler == null) {
					credHandler = (XmlElement) realm.AppendChild(res.doc.CreateElement("CredentialHandler"));
					credHandler.SetAttribute("className", "org.apache.catalina.realm.MessageDigestCredentialHandler");
				}
				credHandler.SetAttribute("algorithm", digest);
			}

			res.doc.Save(res.path);
		}

		public override void CreateService() {
			if (string.IsNullOrEmpty(m_options.ServiceName)) throw new ArgumentException("Service name not specified");
			if (string.IsNullOrEmpty(m_options.ServiceExePath)) throw new ArgumentException("Service exe path not specified");
			if (!File.Exists(m_options.ServiceExePath)) throw new FileNotFoundException("Service exe file not found", m_options.ServiceExePath);

			// The exe path is quoted so spaces survive, e.g. C:\t\bin\svc.exe and name T1 give
			// "C:\t\bin\svc.exe" //RS//T1.
			var path = "\"" + m_options.ServiceExePath + "\" //RS//" + m_options.ServiceName;

			var serviceInstaller = new ServiceInstaller(m_options.ServiceName, path);
			serviceInstaller.StartMode = m_options.ServiceStartMode;
			serviceInstaller.DisplayName = m_options.ServiceDisplayName;

			if (!serviceInstaller.Install()) throw new Exception("Error while installing service");

			// ServiceExists looks for this Parameters key, so a service installed without it
			// reports as absent.
			using (RegistryKey registryKey = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + m_options.ServiceName + "\\Parameters")) {
				registryKey.Close();
			}
		}

		public override void DeleteService() {
			if (string.IsNullOrEmpty(m_options.ServiceName)) throw new ArgumentException("Service name not specified");
			var serviceInstaller = new ServiceInstaller(m_options.ServiceName);
			serviceInstaller.UnInstall();
		}

		/// <summary>
		/// The Context is matched by its path attribute under the first Host; a new one is appended
		/// when none matches.
		/// </summary>
		public override void ConfigureContext(string path, string docBase, bool crossContext) {
			var res = GetServerXmlFile();
			var doc = res.doc;
			var host = doc.SelectSingleNode("/Server/Service/Engine/Host") as XmlElement;
			if (host != null) {
				var context = host.SelectSingleNode("Context[@path='" + path + "']") as XmlElement;
				if (context == null) context = host.AppendChild(doc.CreateElement("Context")) as XmlElement;

				var crossCtx = "true";
				if (!crossContext) crossCtx = "false";

				// Backslashes become forward slashes, e.g. C:\apps\web is written as C:/apps/web.
				context.SetAttribute("docBase", docBase.Replace("\\", "/"));
				context.SetAttribute("crossContext", crossCtx);
				// Set on every call so a newly created Context also carries the path it was looked
				// up by.
				context.SetAttribute("path", path);

				doc.Save(res.path);
			}
			else {
				throw new ArgumentException("Cannot find host element in server.xml");
			}
		}

		/// <summary>
		/// Edits context.xml in ConfDir: a Resource under the root Context is matched by the data
		/// source name or appended, then filled by the data source itself.
		/// </summary>
		public override void ConfigureDataSource(TomcatDataSource dataSource) {
			string confDir = m_options.ConfDir;

			string path = Path.Combine(confDir, "context.xml");
			if (File.Exists(path)) {
				var doc = new XmlDocument();
				try {
					doc.Load(path);
				}
				catch (Exception e) {
					string content = File.ReadAllText(path, Encoding.GetEncoding(1252));
					doc.LoadXml(content);
				}

				var xmlContext = (XmlElement) doc.SelectSingleNode("Context");
				var resource = (XmlElement) xmlContext.SelectSingleNode("Resource[@name='" + dataSource.Name + "']");
				if (resource == null) resource = (XmlElement) xmlContext.AppendChild(doc.CreateElement("Resource"));
				dataSource.ToXmlElement(resource, true);
				doc.Save(path);
			}
			else {
				throw new FileNotFoundException("Cannot find file: " + path, path);
			}
		}

		/// <summary>
		/// Callers save the returned document back to the returned path, so edits replace
		/// server.xml in place.
		/// </summary>
		public (XmlDocument doc, string path) GetServerXmlFile() {
			var file = Path.Combine(m_options.ConfDir, "server.xml");
			if (File.Exists(file)) {
				var doc = new XmlDocument();
				try {
					// Load decodes by the file's own declaration or byte order mark; if that
					// fails, the text is re-read as code page 1252 and LoadXml parses the already
					// decoded string.
					doc.Load(file);
				}
				catch (Exception e) {
					string content = File.ReadAllText(file, Encoding.GetEncoding(1252));
					doc.LoadXml(content);
				}

				return (doc, file);
			}
			else {
				throw new FileNotFoundException("Cannot find file: " + file, file);
			}
		}

		public override void ConfigureConnector(TomcatConnector connector) {
			var res = GetServerXmlFile();
			var doc = res.doc;
			var service = doc.SelectSingleNode("Server/Service") as XmlElement;
			if (service == null) throw new Exception("Cannot find Service/Service element");
			// The lookup uses the current Port, so a connector can be renumbered: Port 8080 with
			// NewPort 8081 finds the 8080 element and rewrites it to 8081.
			var connectorEl = service.SelectSingleNode("Connector[@port='" + connector.Port + "']") as XmlElement;
			if (connectorEl == null) {
				var lastConn = service.SelectNodes("Connector");
				// A new Connector goes right after the last existing one, keeping connectors
				// grouped ahead of later Service children such as Engine.
				if (lastConn.Count > 0)
					connectorEl = service.InsertAfter(doc.CreateElement("Connector"), lastConn[lastConn.Count - 1]) as XmlElement;
				else connectorEl = service.AppendChild(doc.CreateElement("Connector")) as XmlElement;
			}

			connector.ToXmlElement(connectorEl, true);
			// Applied after ToXmlElement so the new port wins over whatever port that call wrote.
			if (connector.NewPort != null)
				connectorEl.SetAttribute("port", connector.NewPort.Value.ToString());

			doc.Save(res.path);
		}

		public override void ConfigureValve(TomcatValve valve) {
			var res = GetServerXmlFile();
			var doc = res.doc;
			var host = doc.SelectSingleNode("Server/Service/Engine/Host") as XmlElement;
			if (host == null) {
				throw new Exception("Cannot find Host element");
			}

			// Valves are matched by className, so at most one is managed per class under the Host.
			var valveEl = host.SelectSingleNode("Valve[@className='" + valve.ClassName + "']") as XmlElement;
			if (valveEl == null) valveEl = host.AppendChild(doc.CreateElement("Valve")) as XmlElement;
			valveEl.SetAttribute("className", valve.ClassName);
			// Only true is written; a false value leaves any existing asyncSupported attribute as
			// it was.
			if (valve.AsyncSupported)
				valveEl.SetAttribute("asyncSupported", valve.AsyncSupported.ToString().ToLower());
			if (valve.OtherAttributes != null) {
				foreach (var pair in valve.OtherAttributes) {
					valveEl.SetAttribute(pair.Key, pair.Value.ToString());
				}
			}

			doc.Save(res.path);
		}

		/// <summary>
		/// Reads tomcat-users.xml from HomePath\conf rather than ConfDir.
		/// </summary>
		public override void ConfigureUser(string userName, string password, string roles) {
			var path = Path.Combine(m_options.HomePath, "conf");
			var file = Path.Combine(path, "tomcat-users.xml");
			if (File.Exists(file)) {
				var doc = new XmlDocument();
				try {
					doc.Load(file);
				}
				catch (Exception e) {
					string content = File.ReadAllText(file, Encoding.GetEncoding(1252));
					doc.LoadXml(content);
				}

				var root = doc.DocumentElement;

				// In case there is an ns element
				var ns = new XmlNamespaceManager(doc.NameTable);
				var xpath = "user";

				// A namespaced root needs a prefixed XPath, because an unprefixed name only
				// matches elements with no namespace.
				if (!string.IsNullOrEmpty(root.NamespaceURI)) {
					ns.AddNamespace("ns", root.NamespaceURI);
					xpath = "ns:" + xpath;
				}

				// An existing user is found by either the username or the name attribute.
				var userEl = root.SelectSingleNode(string.Format(xpath + "[@username='{0}' or @name='{0}']", userName), ns) as XmlElement;
				if (userEl == null) {
					// Created in the root's namespace so the prefixed lookup finds it on the next
					// call.
					userEl = root.AppendChild(doc.CreateElement("user", root.NamespaceURI)) as XmlElement;
					userEl.SetAttribute("username", userName);
				}

				if (!string.IsNullOrEmpty(password)) {
					var passwordValue = password;
					// MD5 and SHA256 store the hash from Belveza.Security.Utils; None stores the
					// password as given.
					if (m_options.PasswordHashType != PasswordHashType.None) {
						if (m_options.PasswordHashType == PasswordHashType.MD5)
							passwordValue = Belveza.Security.Utils.MD5(password);
						else if (m_options.PasswordHashType == PasswordHashType.SHA256)
							passwordValue = Belveza.Security.Utils.SHA256(password);
					}

					userEl.SetAttribute("password", passwordValue);
				}

				if (!string.IsNullOrEmpty(roles)) {
					roles = roles.Trim();
					var existingRolesString = userEl.GetAttribute("roles");
					// If any entry carries a + or - prefix, the roles are merged into the existing
					// list; otherwise the whole attribute is replaced.
					if (roles.Split(',').Any(r => r.Trim().StartsWith("+") || r.Trim().StartsWith("-"))) {
						// This could be "+"" or "-" meaning to add or substract roles
						var existingRoles = new List<string>();

						if (!string.IsNullOrEmpty(existingRolesString)) {
							existingRoles.AddRange(existingRolesString.Split(','));
						}

						var roleList = roles.Split(',');
						foreach (var role in roleList) {
							var roleTrim = role.Trim();
							// Unprefixed entries in a merge count as additions, e.g. existing
							// "gui,admin" with "+status,-admin,jmx" gives "gui,status,jmx".
							if (roleTrim.StartsWith("+") || !roleTrim.StartsWith("-")) {
								if (roleTrim.StartsWith("+")) roleTrim = roleTrim.Substring(1);
								if (!existingRoles.Contains(roleTrim)) {
									existingRoles.Add(roleTrim);
								}
							}
							else if (roleTrim.StartsWith("-")) {
								if (roleTrim.StartsWith("-")) roleTrim = roleTrim.Substring(1);
								if (existingRoles.Contains(roleTrim)) {
									existingRoles.Remove(roleTrim);
								}
							}
						}

						roles = string.Join(",", existingRoles.ToArray());
					}

					userEl.SetAttribute("roles", roles);
				}

				doc.Save(file);
			}
			else {
				throw new FileNotFoundException("Cannot find file: " + file, file);
			}
		}

		public override void Download() {
			// Only http and https URLs are fetched; any other value leaves outputFile null and
			// nothing is unpacked.
			if (string.IsNullOrEmpty(m_options.DownloadURL)) throw new Exception("Download URL not specified in options");

			string tempFile = null;
			string outputFile = null;
			bool isURL = false;
			if (m_options.DownloadURL.StartsWith("http://") || m_options.DownloadURL.StartsWith("https://")) {
				isURL = true;
				using (WebClient client = new WebClient()) {
					tempFile = Path.GetTempFileName();
					try {
						client.DownloadFile(m_options.DownloadURL, outputFile = tempFile);
					}
					catch (Exception e) {
						// A failed download removes the partial temp file, and clearing outputFile
						// skips the unpack step.
						if (File.Exists(outputFile)) File.Delete(outputFile);
						outputFile = null;
					}
				}
			}

			if (!string.IsNullOrEmpty(outputFile)) {
				// The zip holds one apache-tomcat-* folder, which becomes HomePath.
				var unpackDir = outputFile + ".dir";
				System.IO.Compression.ZipFile.ExtractToDirectory(outputFile, unpackDir);
				// The first subdirectory matching apache* becomes HomePath; Directory.Move fails
				// if HomePath already exists.
				Directory.Move(Directory.GetDirectories(unpackDir, "apache*")[0], m_options.HomePath);
				Directory.Delete(unpackDir, true);
				File.Delete(outputFile);
			}
		}

		/// <summary>
		/// Returns true only when the service's Parameters key can be opened; any registry error
		/// yields false.
		/// </summary>
		public override bool ServiceExists() {
			var exists = false;
			try {
				using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + m_options.ServiceName + "\\Parameters")) {
					if (registryKey != null) {
						exists = true;
					}
				}
			}
			catch (Exception e) { }

			return exists;
		}
	}
}
