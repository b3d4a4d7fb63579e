using System.ComponentModel;

namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// BindingList raises list-change events, so a UI bound to the collection sees adds and
	/// removes.
	/// </summary>
	public class Log4jAppenderCollection : BindingList<Log4jAppender>
	{
		/// <summary>
		/// Gets an indivudual <see cref="Log4jAppender" /> object by it's name.
		/// </summary>
		/// <param name="appenderName">The name of the appender for which to search.  Can not be null or empty.</param>
		/// <returns><see cref="Log4jAppender"/> object with the specified appender name.  Returns null if not found.</returns>
		public Log4jAppender GetByName(string appenderName)
		{
			// Names compare case-insensitively and the first match wins, so a later appender with
			// the same name is never returned.
			Log4jAppender found = null;
			foreach (var item in this)
			{
				if (string.Compare(item.Name, appenderName, true) == 0)
				{
					found = item;
					break;
				}
			}
			return found;
		}
	}

	/// <summary>
	/// Holds the option suffixes of one appender, for example "layout.ConversionPattern".
	/// </summary>
	public class Log4jAppenderPropertyCollection : BindingList<Log4jAppenderProperty>
	{
		/// <summary>
		/// Gets an indivudual <see cref="Log4jAppenderProperty" /> object by it's name.
		/// </summary>
		/// <param name="propName">The name of the logger property for which to search.  Can not be null or empty.</param>
		/// <returns><see cref="Log4jAppenderProperty"/> object with the specified name.  Returns null if not found.</returns>
		public Log4jAppenderProperty GetByName(string propName)
		{
			// Same rule as the appender lookup: case-insensitive, and the first match wins.
			Log4jAppenderProperty found = null;
			foreach (var item in this)
			{
				if (string.Compare(item.Name, propName, true) == 0)
				{
					found = item;
					break;
				}
			}
			return found;
		}
	}

}
