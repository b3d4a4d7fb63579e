/*
 * Lists a remote directory by sending GET to its path and parsing the pipe-separated reply: the
 * first line names the columns, and each later line is one entry. Each entry becomes a
 * RemoteDirectory or RemoteFile that inherits this object's server URL and credentials, with its
 * path built under this one.
 */
using System;
using System.Collections.Generic;
using System.IO;
 
namespace Belveza.Net.RemoteFileSystem
{
	public class RemoteDirectory : RemoteFSObject
	{
		public RemoteFSObject[] GetChildren()
		{
			List<RemoteFSObject> l_result;

			l_result = new List<RemoteFSObject>();

			using (StreamReader l_sr = this.ExecuteReader(this.Path, "GET"))
			{
				bool l_first = true;
				// Fields are found by where "name", "type", "size" and "lastmodified" sit in the
				// header, so the server may order columns freely.
				List<string> l_columns = new List<string>();

				while (true)
				{
					string l_line = l_sr.ReadLine();
					if (l_line == null)
						break;

					string[] l_values = l_line.Split('|');

					if (l_first)
					{
						l_first = false;
						l_columns.AddRange(l_values);
					}
					else
					{
						RemoteFSObject l_newChild = null;

						// Rows with fewer fields than the header are skipped silently.
						if (l_values.Length >= l_columns.Count)
						{
							string l_name = l_values[l_columns.IndexOf("name")];
							string l_type = l_values[l_columns.IndexOf("type")];
							long l_size = Convert.ToInt64(l_values[l_columns.IndexOf("size")]);
							long l_lastmodified = Convert.ToInt64(l_values[l_columns.IndexOf("lastmodified")]);

							if (l_type == "D")
								l_newChild = new RemoteDirectory();
							else
							{
								// Any type other than "D" is a file; lastmodified counts
								// milliseconds from 1970-01-01, so 86400000 gives 1970-01-02.
								l_newChild = new RemoteFile();
								((RemoteFile)l_newChild).Length = l_size;
								((RemoteFile)l_newChild).LastModified = new DateTime(1970, 1, 1).AddMilliseconds(l_lastmodified);
							}

							l_newChild.UserName = this.UserName;
							l_newChild.Password = this.Password;
							l_newChild.RemoteURL = this.RemoteURL;
							l_newChild.Name = l_name;
							l_newChild.Path = this.Path;
							// At the root, where the path is empty, a child named a gets path "a",
							// not "/a".
							if (!String.IsNullOrEmpty(l_newChild.Path))
								l_newChild.Path += "/";
							l_newChild.Path += l_name;

							l_result.Add(l_newChild);
						}
					}
				}
			}

			return l_result.ToArray();
		}
	}
}
