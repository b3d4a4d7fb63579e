using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Belveza.Diagnostics.Loggers
{
	/// <summary>
	/// Class with utilities used to manipulate Java's logback library
	/// configuration files.
	/// </summary>
	public class LogbackUtils
	{
		/// <summary>
		/// Retrieves the folder paths of all the logger output files defined in a 
		/// logback.xml configuration file.
		/// </summary>
		/// <param name="logBackConfigFile">Path to the logback.xml file being parsed.</param>
		/// <returns>An array containing all unique folder paths found in configuration.</returns>
		public static string[] GetLogPaths(string logBackConfigFile)
		{
			// Folders are deduplicated case-insensitively below, so "Logs\App" and "logs\app"
			// count once.
			List<string> logPaths = new List<string>();

			XmlDocument xmlDoc = new XmlDocument();
			// A null resolver keeps Load from fetching external DTDs or entities that the file
			// refers to.
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(logBackConfigFile);

			// Only file elements directly under an appender are read here; rolling fileNamePattern
			// values are not.
			var pathNodes = xmlDoc.SelectNodes("//appender/file");
			foreach (XmlNode pathNode in pathNodes)
			{
				string path = pathNode.InnerText;
				// A path with no forward slash has no folder to extract and is skipped, even if it
				// uses backslashes. Example: "logs/app/server.log" yields "logs\app".
				if (!string.IsNullOrEmpty(path) && path.Contains("/"))
				{
					// Extract folder part
					path = path.Substring(0, path.LastIndexOf("/"));

					// Adjust path
					path = path.Replace("/", "\\");

					// Add unique paths to collection
					if (!logPaths.Contains(path, StringComparer.CurrentCultureIgnoreCase))
						logPaths.Add(path);
				}
			}

			return logPaths.ToArray();
		}

		/// <summary>
		/// Retrieves the output file path of each logger defined in a 
		/// logback.xml configuration file.
		/// </summary>
		/// <param name="logBackConfigFile">Path to the logback.xml file being parsed.</param>
		/// <returns>A dictionary mapping logger names to their output file paths.</returns>
		public static Dictionary<string, string> GetLoggerFilePaths(string logBackConfigFile)
		{
			Dictionary<string, string> loggerPaths = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(logBackConfigFile);

			// Only references whose parent is root or a named logger are mapped. The root logger
			// is keyed as "root".
			var appenderRefNodes = xmlDoc.SelectNodes("//appender-ref");
			foreach (XmlNode xmlAppenderRefNode in appenderRefNodes)
			{
				// Get logger name
				var appenderRefEle = xmlAppenderRefNode as XmlElement;
				if (appenderRefEle != null)
				{
					var loggerEle = appenderRefEle.ParentNode as XmlElement;
					if (loggerEle != null)
					{
						string parentEleName = null;
						if (loggerEle.Name == "root")
						{
							parentEleName = "root";
						}
						else if (loggerEle.Name == "logger")
						{
							parentEleName = loggerEle.GetAttribute("name");
						}

						if (string.IsNullOrEmpty(parentEleName))
							continue;

						string appenderName = appenderRefEle.GetAttribute("ref");
						if (!string.IsNullOrEmpty(appenderName))
						{
							XmlElement appenderEle = null;
							// Appender names match case-sensitively. The first appender with that
							// name and a file child wins, and appenders without a file child are
							// passed over.
							foreach (XmlNode appenderNode in xmlDoc.SelectNodes("//appender"))
							{
								var candidateEle = appenderNode as XmlElement;
								if (candidateEle != null && candidateEle.GetAttribute("name") == appenderName)
								{
									appenderEle = candidateEle.SelectSingleNode("file") as XmlElement;
									if (appenderEle != null)
										break;
								}
							}
							if (appenderEle != null)
							{
								string logFilePath = appenderEle.InnerText.Replace("/", "\\");
								
								// Later references for the same logger overwrite earlier ones, so
								// the last referenced appender with a file wins. Keys compare
								// case-insensitively.
								loggerPaths[parentEleName] = logFilePath;
							}
						}
					}
				}
			}

			return loggerPaths;
		}

		/// <summary>
		/// Parses a logback.xml configuration file and substitutes file output paths
		/// for the specified path.
		/// </summary>
		/// <param name="logBackConfigFile">Path to the logback.xml file being parsed.</param>
		/// <param name="logPath">The new log output path.</param>
		public static void SetLogPath(string logBackConfigFile, string logPath)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(logBackConfigFile);

			// Both plain output files and rolling patterns are moved, so rolled files land in the
			// same folder as the active file.
			var xpaths = new string[] { "//appender/file", "//rollingPolicy/fileNamePattern" };
			foreach (string xpath in xpaths)
			{
				var pathNodes = xmlDoc.SelectNodes(xpath);
				foreach (XmlNode pathNode in pathNodes)
				{
					string path = pathNode.InnerText;
					if (!string.IsNullOrEmpty(path) && path.Contains("/"))
					{
						// Extract file name
						string file = System.IO.Path.Combine(logPath, path.Substring(path.LastIndexOf("/") + 1));
						pathNode.InnerText = file.Replace("\\", "/");
					}
				}
			}

			// Overwrites the input file. XmlDocument drops insignificant whitespace by default, so
			// the file's layout can change.
			xmlDoc.Save(logBackConfigFile);
		}
	}
}
