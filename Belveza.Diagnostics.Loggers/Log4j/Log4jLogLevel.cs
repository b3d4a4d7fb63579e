namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// The valid log levels supported by Log4J
	/// </summary>
	public enum Log4jLogLevel
	{
		/// <summary>
		/// Level that determines that all logging output should be disabled
		/// </summary>
		OFF,
		/// <summary>
		/// Level that determines that only FATAL logging output should be captured
		/// </summary>
		FATAL,
		/// <summary>
		/// Level that determines that only ERROR .. FATAL logging output should be captured
		/// </summary>
		ERROR,
		/// <summary>
		/// Level that determines that only WARN .. FATAL logging output should be captured
		/// </summary>
		WARN,
		/// <summary>
		/// Level that determines that only INFO .. FATAL logging output should be captured
		/// </summary>
		INFO,
		/// <summary>
		/// Level that determines that only DEBUG .. FATAL logging output should be captured
		/// </summary>
		DEBUG,
		/// <summary>
		/// Level that determines that only TRACE .. FATAL logging output should be captured
		/// </summary>
		TRACE,
		/// <summary>
		/// Level that determines that all logging output should be captured
		/// </summary>
		ALL
	}
}
