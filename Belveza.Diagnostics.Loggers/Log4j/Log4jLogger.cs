namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// <see cref="Log4jLogger"/> represents a log4j logger definition
	/// </summary>
	public class Log4jLogger : Log4jConfigItem
	{
		/// <summary>
		/// The level that determines what log level nessages that should be logged.
		/// </summary>
		public Log4jLogLevel Level { get; set; }

		/// <summary>
		/// The name of the log name that uses the configuration definition.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// One or more strings that indicate the named appender or 
		/// appenders that are used fopr the logger.
		/// </summary>
		public string[] AppenderNames { get; set; }
	}

}
