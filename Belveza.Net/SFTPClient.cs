/*
 * Wraps a SharpSsh Sftp connection built from SFTPSettings for directory changes, listings,
 * uploads and downloads. Each operation calls OpenConnection itself when no connection exists, and
 * Dispose closes it and resets the field to null. A private key is used when a key path or key
 * bytes are given, otherwise the password. Key bytes are written to a temp file that Dispose
 * deletes.
 */
using System;
using Tamir.SharpSsh;
using Tamir.SharpSsh.jsch;
using Tamir.Streams;
using System.IO;
using System.Collections;

namespace Belveza.Net
{
    public class SFTPClient : IDisposable
    {
        private Sftp m_connection = null;
        private SFTPSettings m_settings = null;
        /// <summary>
        /// Set only when the key came as bytes; the file stays on disk until Dispose.
        /// </summary>
        private string m_tempKeyFile = null;

        public SFTPClient(SFTPSettings settings)
        {
            m_settings = settings;
        }

        public void OpenConnection()
        {
            // Only the host and port of ServerURL are used; the scheme and path are not read.
            Uri url = new Uri(m_settings.ServerURL);

            m_connection = new Sftp(url.Host, m_settings.UserName);
            if (!String.IsNullOrEmpty(m_settings.PrivateKeyFile) ||
                (m_settings.PrivateKeyFileBytes != null && m_settings.PrivateKeyFileBytes.Length > 0))
            {
                string keyFile = m_settings.PrivateKeyFile;
                // Key bytes take precedence: if both a path and bytes are set, the temp file is
                // used.
                if (m_settings.PrivateKeyFileBytes != null && m_settings.PrivateKeyFileBytes.Length > 0)
                {
                    // GetTempFileName creates an empty file, which then receives the key bytes.
                    keyFile = Path.GetTempFileName();
                    File.WriteAllBytes(keyFile, m_settings.PrivateKeyFileBytes);
                    m_tempKeyFile = keyFile;
                }
                // An empty passphrase selects the overload that takes none.
                if (!String.IsNullOrEmpty(m_settings.PrivateKeyPassphrase))
                {
                    m_connection.AddIdentityFile(keyFile, m_settings.PrivateKeyPassphrase);
                }
                else
                {
                    m_connection.AddIdentityFile(keyFile);
                }
                
            }
            else
             {
                 m_connection.Password = m_settings.Password;
             }
            if (url.IsDefaultPort)
                m_connection.Connect();
            else
                m_connection.Connect(url.Port);
        }

        public void ChangeDir(string path)
        {
            if (m_connection == null)
                OpenConnection();
            // Changes the channel's working directory, against which relative names such as
            // UploadStream's are resolved.
            m_connection.SftpChannel.cd(new Tamir.SharpSsh.java.String(path));
        }

        public void DownloadFile(string path, Stream stm)
        {
            if (m_connection == null)
                OpenConnection();
            // The caller's stream receives the remote bytes through SFTPOutputStreamWrapper.
            m_connection.SftpChannel.get(new Tamir.SharpSsh.java.String(path), new SFTPOutputStreamWrapper(stm));
        }

        public void DownloadFile(string path, string outputFile)
        {
            if (m_connection == null)
                OpenConnection();
            m_connection.Get(path, outputFile);
        }

        public void MakeDir(string path)
        {
            if (m_connection == null)
                OpenConnection();
            m_connection.Mkdir(path);
        }

        public ArrayList GetFileList(string path)
        {
            if (m_connection == null)
                OpenConnection();
            return m_connection.GetFileList(path);
        }

        public void UploadFile(string fileName, string altFileName)
        {
            if (m_connection == null)
                OpenConnection();
            // RemoteDir "/in", fileName "C:\out\a.csv" and no alternative name give "/in/a.csv".
            string remoteFile = m_settings.RemoteDir;
            if (!remoteFile.EndsWith("/"))
                remoteFile += "/";

            if (!String.IsNullOrEmpty(altFileName))
                remoteFile += altFileName;
            else
                remoteFile += Path.GetFileName(fileName);
            m_connection.Put(fileName, remoteFile);
        }

        public void UploadStream(Stream stm, string altFileName)
        {
            if (m_connection == null)
                OpenConnection();
            // altFileName is passed as given, without RemoteDir, and an existing file is
            // overwritten; the wrapper is disposed after put.
            using (InputStreamWrapper wrp = new InputStreamWrapper(stm))
            {
                m_connection.SftpChannel.put(wrp, new Tamir.SharpSsh.java.String(altFileName), ChannelSftp.OVERWRITE);
            }
        }

        public SSHClient SSHClient
        {
            get
            {
                if (m_connection == null)
                    OpenConnection();
                // Each read builds a new SSHClient on the same session.
                return new SSHClient(m_connection.Session);
            }
        }

        public void Dispose()
        {
            if (m_connection != null)
            {
                m_connection.Close();
                m_connection = null;
            }
            // The temp key file is deleted after the connection is closed.
            if (!String.IsNullOrEmpty(m_tempKeyFile))
            {
                File.Delete(m_tempKeyFile);
            }
        }

    }
}
