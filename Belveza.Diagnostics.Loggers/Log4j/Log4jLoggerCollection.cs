using System.ComponentModel;

namespace Belveza.Diagnostics.Loggers.Log4j
{
	public class Log4jLoggerCollection: BindingList<Log4jLogger>
	{
		/// <summary>
		/// Gets an indivudual <see cref="Log4jLogger" /> object by it's name.
		/// </summary>
		/// <param name="loggerName">The name of the logger for which to search.  Can not be null or empty.</param>
		/// <returns><see cref="Log4jLogger"/> object with the specified logger name.  Returns null if not found.</returns>
		public Log4jLogger GetByName(string loggerName)
		{
			// Case-insensitive, and the first match wins. Parsed logger names keep the "logger."
			// prefix, for example "logger.app", or are "rootLogger".
			Log4jLogger found = null;
			foreach (var item in this)
			{
				if (string.Compare(item.Name, loggerName, true) == 0)
				{
					found = item;
					break;
				}
			}
			return found;
		}
	}
}
