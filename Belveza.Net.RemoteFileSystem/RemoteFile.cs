/*
 * A remote file whose operations are POST requests to its own path with an action query, the
 * server doing the work.
 */
using System;
using System.IO;

namespace Belveza.Net.RemoteFileSystem
{
	public class RemoteFile : RemoteFSObject
	{
		public DateTime LastModified { get; set; }
		public long Length { get; set; }

		public void Delete()
		{
			this.ExecuteQuery(this.Path + "?action=delete", "POST", null, null);
		}

		public void MoveTo(string remotePath)
		{
			// The target is escaped as one query value, so "/" or "&" in it stay inside newfile.
			this.ExecuteQuery(this.Path + "?action=move&newfile=" + Uri.EscapeDataString(remotePath), "POST", null, null);
		}

		public void CopyTo(string remotePath)
		{
			this.ExecuteQuery(this.Path + "?action=copy&newfile=" + Uri.EscapeDataString(remotePath), "POST", null, null);
		}

		public long GetUploadedBytes()
		{
			long l_result = 0;

			// The partial name includes the file's modification time and length, so a changed
			// source matches no earlier partial; an empty reply counts as 0 bytes.
			string l_partFile = this.Path + "." + this.LastModified.ToString("yyyyMMddHHmmss") + "_" + this.Length.ToString() + ".partial";

			using (StreamReader l_sr = this.ExecuteReader(l_partFile + "?action=size", "POST"))
			{
				string l_answer = l_sr.ReadLine();

				if (l_answer != null)
					l_result = Convert.ToInt64(l_answer);
			}

			return l_result;
		}

		public void UploadChunk()
		{

		}
	}
}
