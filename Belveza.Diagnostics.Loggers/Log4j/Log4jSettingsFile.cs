using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Belveza.Runtime.InteropServices.Java.Configuration;
using System.IO;

namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// Object model that provides a more user friendly way access to data contained within
	/// a log4j configuration (*.properties) file.
	/// </summary>
	public class Log4jSettingsFile
	{
		private JavaPropertiesFile m_propsFile = null;

		private Log4jAppenderCollection m_appenders = new Log4jAppenderCollection();

		public Log4jSettingsFile() { }

		/// <summary>
		/// Neither pattern is anchored, so a match anywhere in a key counts. The appender name
		/// stops at the first dot and the rest is the option. Example:
		/// "log4j.appender.R.layout.ConversionPattern" gives name "R" and option
		/// "layout.ConversionPattern".
		/// </summary>
		private const string REGEX_APPENDER = "log4j\\.appender\\.(?<AppenderName>[^\\.]+)(\\.(?<AppenderOption>.+))?";
		/// <summary>
		/// LoggerName is the whole name after "logger.", so "log4j.logger.app.db" gives "app.db"
		/// (the name SyncPropertiesFile writes back), or "rootLogger".
		/// </summary>
		private const string REGEX_LOGGER = "log4j\\.(logger\\.(?<LoggerName>.+)|(?<LoggerName>rootLogger))";

		/// <summary>
		/// Gets the <see cref="Log4jAppender"/> objects associated with this file object.
		/// </summary>
		public Log4jAppenderCollection Appenders
		{
			get { return m_appenders; }
			set { m_appenders = value; }
		}

		/// <summary>
		/// Gets the <see cref="Log4jLogger"/> objects associated with this file object.
		/// </summary>
		public Log4jLoggerCollection Loggers
		{
			get { return m_loggers; }
			set { m_loggers = value; }
		}

		private Log4jLoggerCollection m_loggers = new Log4jLoggerCollection();

		/// <summary>
		/// Instantiate a <see cref="Log4jSettingsFile"/> from a physical
		/// log4j configuration file on disk.
		/// </summary>
		/// <param name="fileName">The file name of the <a href="https://logging.apache.org/log4j/1.2/manual.html#Example_Appl_Config_File">log4j configuration properties file</a> to open.</param>
		/// <returns>A <see cref="Log4jSettingsFile"/> object containing all log4j configurations parsed from the settings file.</returns>
		public static Log4jSettingsFile FromFile(string fileName)
		{
			// Determine file type
			Log4jSettingsFile log4JFile;
			string fileExt = Path.GetExtension(fileName);
			// The extension check ignores case, and any extension other than .properties throws.
			if (string.Compare(".properties", fileExt, true) == 0)
			{
				var propsFile = JavaPropertiesFile.FromFile(fileName);
				log4JFile = FromPropertiesFile(propsFile);
			}
			else
			{
				throw new Exception("Invalid file extension: " + fileExt);
			}
			return log4JFile;
		}

		/// <summary>
		/// Instantiate a <see cref="Log4jSettingsFile"/> from a stream containing
		/// log4j connfiguation properties.
		/// </summary>
		/// <param name="stm">The stream from which to read a <a href="https://logging.apache.org/log4j/1.2/manual.html#Example_Appl_Config_File">log4j configuration properties file</a></param>
		/// <returns>A <see cref="Log4jSettingsFile"/> object containing all log4j configurations parsed from the settings properties.</returns>
		public static Log4jSettingsFile FromStream(Stream stm)
		{
			return FromPropertiesFile(JavaPropertiesFile.FromStream(stm));
		}

		/// <summary>
		/// Instantiate a <see cref="Log4jSettingsFile"/> from a data in a
		/// <see cref="JavaPropertiesFile"/> object.
		/// </summary>
		/// <param name="propFile">The <see cref="JavaPropertiesFile"/> object with data read from a <a href="https://logging.apache.org/log4j/1.2/manual.html#Example_Appl_Config_File">log4j configuration properties file</a>.</param>
		/// <returns>A <see cref="Log4jSettingsFile"/> object containing all log4j configurations parsed from the settings file.</returns>
		public static Log4jSettingsFile FromPropertiesFile(JavaPropertiesFile propFile)
		{
			Log4jSettingsFile log4JFile = new Log4jSettingsFile();

			Regex regexAppender = new Regex(REGEX_APPENDER);
			Regex regexLogger = new Regex(REGEX_LOGGER);

			log4JFile.m_propsFile = propFile;
			// Other entry kinds are skipped and stay in the file untouched.
			foreach (var entry in propFile.Entries)
			{
				// Only valid keys are VALUE types
				if (entry is JavaPropertiesFile.JavaPropertyValue)
				{
					var propVal = (JavaPropertiesFile.JavaPropertyValue)entry;

					string key = propVal.Name;
					Match matchAppender = regexAppender.Match(key);
					Match matchLogger = regexLogger.Match(key);
					// Appender keys are tried before logger keys.
					if (matchAppender.Success)
					{
						string appenderName = matchAppender.Groups["AppenderName"].Value;
						string appenderOption = matchAppender.Groups["AppenderOption"].Value;
						string value = propVal.Value;

						Log4jAppender appender = log4JFile.m_appenders.GetByName(appenderName);
						// Whichever key of an appender comes first creates it, so option keys may
						// come before the class key.
						if (appender == null)
						{
							appender = new Log4jAppender() { Name = appenderName };
							log4JFile.m_appenders.Add(appender);
						}
						// The bare appender key holds the implementing class, and its entry
						// becomes the appender's backing value.
						if (string.IsNullOrEmpty(appenderOption))
						{
							appender.ClassName = value;
							appender.PropertiesValueObject = propVal;
						}
						else
						{
							appender.Properties.Add(new Log4jAppenderProperty() { Name = appenderOption, Value = value, PropertiesValueObject = propVal });
						}
					}
					else if (matchLogger.Success)
					{
						// Each logger key adds a new logger, and repeated keys are not merged.
						var logger = new Log4jLogger();
						// The value has the form "level, appender, ...". Example: "DEBUG, A1, R"
						// gives level DEBUG and appenders A1 and R.
						var optionValues = propVal.Value.Split(new char[] { ',' });
						for (int i = 0; i < optionValues.Length; i++)
							optionValues[i] = optionValues[i].Trim();

						Log4jLogLevel level;
						// An empty or unknown level leaves Level at its default, OFF.
						if (Enum.TryParse<Log4jLogLevel>(optionValues[0].Trim(), true, out level))
							logger.Level = level;

						logger.Name = matchLogger.Groups["LoggerName"].Value;
						logger.PropertiesValueObject = propVal;

						// A value that holds only a level leaves AppenderNames null.
						if (optionValues.Length > 1)
						{
							logger.AppenderNames = new string[optionValues.Length - 1];
							Array.Copy(optionValues, 1, logger.AppenderNames, 0, optionValues.Length - 1);
						}

						log4JFile.m_loggers.Add(logger);
					}
				}
			}

			return log4JFile;
		}

		/// <summary>
		/// This method synchronizes the <see cref="JavaPropertiesFile" /> object with
		/// the contents of the <see cref="Log4jSettingsFile"/> so that it can be written
		/// out to disk correctly.
		/// </summary>
		/// <remarks>
		/// This method is called internally by <see cref="SavePropertiesFile(string)" />;
		/// this is only needed if access to the <see cref="JavaPropertiesFile" /> object
		/// hold the file data is needed without writing it to disk.
		/// </remarks>
		public void SyncPropertiesFile()
		{
			// A directly constructed object has no backing file, so an empty one is created.
			if (m_propsFile == null)
			{
				m_propsFile = new JavaPropertiesFile();
			}

			// Sync Loggers
			foreach (var logger in m_loggers)
			{
				var val = logger.PropertiesValueObject;
				if (val == null)
				{
					// A new logger gets an entry appended at the end of the file. Loggers read
					// from disk reuse their own entry in place.
					string name = "log4j.";
					if (string.Compare(logger.Name, "rootLogger", true) != 0)
						name += "logger.";
					name += logger.Name;
					m_propsFile.Entries.Add(val = logger.PropertiesValueObject = new JavaPropertiesFile.JavaPropertyValue() { Name = name });
				}

				var valueList = new List<string>();
				// Levels are written in lower case with ", " between items, for example "debug,
				// A1, R".
				valueList.Add(logger.Level.ToString().ToLower());
				if (logger.AppenderNames != null && logger.AppenderNames.Length > 0)
					valueList.AddRange(logger.AppenderNames);

				val.Value = string.Join(", ", valueList.ToArray());
			}

			// Sync Appenders
			foreach (var appender in m_appenders)
			{
				var val = appender.PropertiesValueObject;
				if (val == null)
				{
					m_propsFile.Entries.Add(val = appender.PropertiesValueObject = new JavaPropertiesFile.JavaPropertyValue() { Name = "log4j.appender." + appender.Name });
				}

				val.Value = appender.ClassName;

				foreach (var prop in appender.Properties)
				{
					val = prop.PropertiesValueObject;
					if (val == null)
					{
						m_propsFile.Entries.Add(val = prop.PropertiesValueObject = new JavaPropertiesFile.JavaPropertyValue());
					}

					// Each property's key is rebuilt from the current appender and property names,
					// so renames are written back.
					val.Name = "log4j.appender." + appender.Name + "." + prop.Name;
					val.Value = prop.Value;
				}
			}
		}

		/// <summary>
		/// Writes all log4j configuration settings to a specified
		/// <a href="https://logging.apache.org/log4j/1.2/manual.html#Example_Appl_Config_File">log4j configuration properties file</a>.
		/// </summary>
		/// <param name="fileName">The full path to an output file.</param>
		public void SavePropertiesFile(string fileName)
		{
			// Sync runs first so edits made through the object model reach the properties file
			// before it is written.
			SyncPropertiesFile();
			m_propsFile.Save(fileName);
		}
	}
}
