using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Belveza.Runtime.InteropServices.Java.Configuration
{
	/// <summary>
	/// A Java .properties file (ISO-8859-1) kept line by line, so comments and blank lines
	/// survive a save.
	/// </summary>
	public class JavaPropertiesFile
	{
		/// <summary>
		/// One line of the file: a comment or blank line, or (as <see cref="JavaPropertyValue"/>) a key and its value.
		/// </summary>
		public class JavaPropertyEntry
		{
			internal string m_line;

			internal virtual string ToLine()
			{
				return m_line;
			}
		}

		/// <summary>
		/// A key and its (unescaped) value.
		/// </summary>
		public class JavaPropertyValue : JavaPropertyEntry
		{
			public string Name { get; set; }

			public string Value { get; set; }

			internal override string ToLine()
			{
				return Escape(Name, "=: #!") + "=" + Escape(Value, null);
			}
		}

		private static readonly Encoding s_encoding = Encoding.GetEncoding(28591);

		/// <summary>
		/// The lines of the file in their order.
		/// </summary>
		public List<JavaPropertyEntry> Entries { get; } = new List<JavaPropertyEntry>();

		public static JavaPropertiesFile FromFile(string fileName)
		{
			using (FileStream stm = File.OpenRead(fileName))
			{
				return FromStream(stm);
			}
		}

		public static JavaPropertiesFile FromStream(Stream stm)
		{
			var file = new JavaPropertiesFile();
			var reader = new StreamReader(stm, s_encoding);
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				string text = line.TrimStart(' ', '\t', '\f');
				if (text.Length == 0 || text[0] == '#' || text[0] == '!')
				{
					file.Entries.Add(new JavaPropertyEntry() { m_line = line });
					continue;
				}
				// An odd number of backslashes at the end joins the next line.
				while ((text.Length - text.TrimEnd('\\').Length) % 2 == 1 && (line = reader.ReadLine()) != null)
				{
					text = text.Substring(0, text.Length - 1) + line.TrimStart(' ', '\t', '\f');
				}
				// The key ends at the first unescaped '=', ':' or white space.
				int i = 0;
				while (i < text.Length && "=: \t\f".IndexOf(text[i]) < 0)
				{
					i += text[i] == '\\' ? 2 : 1;
				}
				i = Math.Min(i, text.Length);
				string key = text.Substring(0, i);
				while (i < text.Length && " \t\f".IndexOf(text[i]) >= 0) i++;
				if (i < text.Length && (text[i] == '=' || text[i] == ':')) i++;
				while (i < text.Length && " \t\f".IndexOf(text[i]) >= 0) i++;
				file.Entries.Add(new JavaPropertyValue() { Name = Unescape(key), Value = Unescape(text.Substring(i)) });
			}
			return file;
		}

		public void Save(string fileName)
		{
			using (var writer = new StreamWriter(fileName, false, s_encoding))
			{
				foreach (JavaPropertyEntry entry in Entries)
				{
					writer.WriteLine(entry.ToLine());
				}
			}
		}

		private static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\')
				{
					if (++i == s.Length) break;
					c = s[i];
					if (c == 'u' && i + 4 < s.Length)
					{
						c = (char)Convert.ToInt32(s.Substring(i + 1, 4), 16);
						i += 4;
					}
					else
					{
						c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c == 'f' ? '\f' : c;
					}
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Escapes backslashes, a leading space, the given characters and any character outside printable ASCII.
		/// </summary>
		private static string Escape(string s, string special)
		{
			var sb = new StringBuilder();
			foreach (char c in s ?? "")
			{
				if (c == '\\' || (c == ' ' && sb.Length == 0) || (special != null && special.IndexOf(c) >= 0))
					sb.Append('\\').Append(c);
				else if (c < 0x20 || c > 0x7e)
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
