namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// Abstract <see cref="Log4jConfigItem"/> that implements some of the
	/// basic functionality used by all Log4j Configuration elements
	/// </summary>
	public abstract class Log4jConfigItem
	{
		/// <summary>
		/// Gets/Sets the internal <see cref="JavaPropertiesFile.JavaPropertyValue"/> object
		/// assocated with this object.
		/// </summary>
		public Belveza.Runtime.InteropServices.Java.Configuration.JavaPropertiesFile.JavaPropertyValue PropertiesValueObject
		{
			// Links the item to its entry in the parsed properties file. SyncPropertiesFile writes
			// edits back through it, and null means the item has no entry yet.
			get { return m_propertiesValueObject; }
			set { m_propertiesValueObject = value; }
		}
		private Belveza.Runtime.InteropServices.Java.Configuration.JavaPropertiesFile.JavaPropertyValue m_propertiesValueObject = null;
	}
}
