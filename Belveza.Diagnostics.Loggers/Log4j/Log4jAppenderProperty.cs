namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// <see cref="Log4jAppenderProperty"/> represents a log4j appender property.
	/// </summary>
	public class Log4jAppenderProperty : Log4jConfigItem
	{
		/// <summary>
		/// The name of the log appender property.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The value of the log appender property.
		/// </summary>
		public string Value { get; set; }
	}
}
