using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Belveza.Diagnostics.Loggers.Log4j
{
	/// <summary>
	/// A log file found by <see cref="Log4jUtils.GetLogFiles(string, bool)"/>, with its dated or
	/// rotated copies as <see cref="Versions"/>. Two objects are equal when their full names are.
	/// </summary>
	public class Log4jLogFile : INotifyPropertyChanged
	{
		private readonly string m_fullName;

		public Log4jLogFile(string fullName)
		{
			m_fullName = fullName;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get { return Path.GetFileName(m_fullName); }
		}

		/// <summary>
		/// The file's full path; rotated copies start with it, e.g. app.log.1 or app.log.2024-01-15.
		/// </summary>
		public string LogBaseFullName
		{
			get { return m_fullName; }
		}

		/// <summary>
		/// The id of the last scan that saw this file.
		/// </summary>
		public Guid UpdateCycleId { get; set; }

		public IList<Log4jLogFile> Versions { get; } = new List<Log4jLogFile>();

		/// <summary>
		/// Tells bound views that the file's properties (e.g. its versions) have changed.
		/// </summary>
		public void RaisePropsChanged()
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
		}

		public override bool Equals(object obj)
		{
			return obj is Log4jLogFile other && m_fullName == other.m_fullName;
		}

		public override int GetHashCode()
		{
			return m_fullName.GetHashCode();
		}
	}
}
