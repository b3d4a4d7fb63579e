using Belveza.Runtime.InteropServices.Java.Configuration;

namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// <see cref="Log4jAppender"/> represents a log4j appender implemented by a
	/// specific class specified by <see cref="Log4jAppender.ClassName"/> and 
	/// each can have it's own set of properties used to controls it's output.
	/// </summary>
	public class Log4jAppender : Log4jConfigItem
	{
		/// <summary>
		/// Gets/Sets the name of the class that implements the appender.
		/// </summary>
		public string ClassName { get; set; }

		/// <summary>
		/// Gets/Sets the name of the log appender.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets/Sets the properties of the log appender.
		/// </summary>
		public Log4jAppenderPropertyCollection m_properties = new Log4jAppenderPropertyCollection();
		/// <summary>
		/// Properties and the public m_properties field are the same collection, and setting either
		/// replaces it for both. Items hold option suffixes, for example
		/// "layout.ConversionPattern".
		/// </summary>
		public Log4jAppenderPropertyCollection Properties
		{
			get
			{
				return m_properties;
			}
			set
			{
				m_properties = value;
			}
		}
	}
}
