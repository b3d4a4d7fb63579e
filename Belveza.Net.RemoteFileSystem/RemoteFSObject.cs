/*
 * Base for remote entries, holding server URL, credentials, name and path, and the HTTP helpers
 * behind every request. ExecuteQuery appends the path to RemoteURL, adds Basic authentication when
 * a user name is set, optionally uploads a stream and copies the reply into another. ExecuteReader
 * buffers that reply in memory and returns a UTF-8 reader over it. Setting RemoteURL moves any
 * user info in the URL into UserName and Password.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace Belveza.Net.RemoteFileSystem
{
	public abstract class RemoteFSObject
	{
		private string m_remoteURL = null;

		public RemoteFSObject()
		{
			// An empty path addresses RemoteURL itself, since ExecuteQuery then appends nothing.
			this.Path = String.Empty;
		}

		public string Name { get; set; }
		public string Path { get; set; }

		public string RemoteURL
		{
			get { return this.m_remoteURL; }
			set 
			{
				this.m_remoteURL = value;

				// Check if UserName/Password is in URL
				if (!String.IsNullOrEmpty(value))
				{
					Uri l_uri = new Uri(value);
					string l_userInfo = l_uri.GetComponents(UriComponents.UserInfo, UriFormat.UriEscaped);
					string l_userInfoUnescaped = l_uri.GetComponents(UriComponents.UserInfo, UriFormat.Unescaped);

					if (!String.IsNullOrEmpty(l_userInfo))
					{
						// remove userinfo from URI
						value = value.Replace(l_userInfo + "@", "");

						// Get username/password
						string[] l_parts = l_userInfoUnescaped.Split(new char[] { ':' }, 2);

						this.UserName = l_parts[0];
						this.Password = l_parts.Length > 1 ? l_parts[1] : String.Empty;
						this.m_remoteURL = value;
					}
				}
			}
		}

		public string UserName { get; set; }
		public string Password { get; set; }


		protected void ExecuteQuery(string subUrl, string method, Stream upStream, Stream downStream)
		{
			HttpWebRequest l_webReq = null;
			HttpWebResponse l_webRsp = null;

			// Separate root URL, subUrl should be with parameters
			string l_url = this.RemoteURL;
			if (!String.IsNullOrEmpty(subUrl))
			{
				if (!l_url.EndsWith("/"))
					l_url += "/";

				l_url += subUrl;
			}

			l_webReq = (HttpWebRequest)WebRequest.Create(l_url);

			// Add username/password
			if (!String.IsNullOrEmpty(this.UserName))
			{
				string l_userAndPass = this.UserName + ":" + this.Password;

				// The header is set before sending, so credentials go with the first request
				// rather than after a 401 challenge.
				l_userAndPass = Convert.ToBase64String(Encoding.Default.GetBytes(l_userAndPass));

				l_webReq.Headers["Authorization"] = "Basic " + l_userAndPass;
			}

			byte[] l_buffer;
			l_buffer = new byte[16384];

			l_webReq.Method = method;

			if (upStream != null)
			{
				// Read file from HDD Stream and write to server
				using (Stream l_ws = l_webReq.GetRequestStream())
				{
					// Uploads from upStream's current position in 16 KB blocks until Read returns
					// 0; the stream is left open for the caller.
					while(true)
					{
						int l_readNum = upStream.Read(l_buffer, 0, l_buffer.Length);

						if (l_readNum <= 0)
							break;

						l_ws.Write(l_buffer, 0, l_readNum);
					}
				}
			}
			else if (method == "POST")
				l_webReq.ContentLength = 0; // Mono sends no Content-Length for an empty POST otherwise (411)

			// Traverse responseStream
			l_webRsp = (HttpWebResponse)l_webReq.GetResponse();
			using (Stream l_responseStream = l_webRsp.GetResponseStream())
			{
				while (true)
				{
					int l_readNum = l_responseStream.Read(l_buffer, 0, l_buffer.Length);
 
					if (l_readNum <= 0)
						break;

					// The reply is read to its end even when downStream is null, in which case the
					// body is discarded.
					if (downStream != null)
						downStream.Write(l_buffer, 0, l_readNum);
				}
			}
		}

		protected StreamReader ExecuteReader(string subUrl, string method)
		{
			StreamReader l_sr = null;
			MemoryStream l_ms = new MemoryStream();

			try
			{
				this.ExecuteQuery(subUrl, method, null, l_ms);

				// Rewinds so reading starts at the first reply byte; on success the caller owns
				// the reader and its buffer, on failure the buffer is disposed and the exception
				// rethrown.
				l_ms.Seek(0, SeekOrigin.Begin);
				l_sr = new StreamReader(l_ms, Encoding.UTF8);
			}
			catch (Exception)
			{
				l_ms.Dispose();
				throw;
			}

			return l_sr;
		}
	}
}
