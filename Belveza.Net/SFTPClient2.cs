/*
 * Wraps an SSH.NET SftpClient built from SFTPSettings, with password authentication only. Unlike
 * SFTPClient, no member connects on demand: OpenConnection must run before Exists, PrintDirList or
 * the uploads, which use m_innerClient directly. Remote names come from buildRemotePath, which
 * joins a directory (the argument, else settings RemoteDir, else "/") to the local file's name.
 * UploadFile either writes to a ".tmp" name and renames it into place or writes directly, and
 * UploadFileOrResume appends to a partial remote file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Security;
using Renci.SshNet.Sftp;
using System.IO;
using System.Diagnostics;

namespace Belveza.Net
{
    public class SFTPClient2: IDisposable
    {
        /// <summary>
        /// Null until OpenConnection and again after Dispose.
        /// </summary>
        Renci.SshNet.SftpClient m_innerClient = null;
        SFTPSettings m_config = null;
        
        public SFTPClient2(SFTPSettings settings)
        {
            m_config = settings;
        }
        
        public void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing.
            if (m_innerClient != null)
            {
                m_innerClient.Disconnect();
                m_innerClient.Dispose();
                m_innerClient = null;
            }
        }

        /// <summary>
        /// Checks if file exists in remote directory
        /// </summary>
        public bool Exists(string localFile, string remoteDir = null)
        {
            // Only the name part of localFile is kept, so "C:\out\a.csv" with RemoteDir "/in"
            // checks "/in/a.csv".
            string remoteFileName = buildRemotePath(localFile, remoteDir);
            return m_innerClient.Exists(remoteFileName);

        }

        public void OpenConnection()
        {
            Uri url = new Uri(m_config.ServerURL);

            List<AuthenticationMethod> authList = new List<AuthenticationMethod>();
            // Only a password method is added; the private key settings are not read here.
            authList.Add(new PasswordAuthenticationMethod(m_config.UserName, m_config.Password));
            ConnectionInfo ci = new ConnectionInfo(url.Host, url.Port == -1 ? 22 : url.Port, m_config.UserName, authList.ToArray());

            m_innerClient = new Renci.SshNet.SftpClient(ci);
            m_innerClient.Connect();
        }
        
        /// <summary>
        /// Examples: fileName "C:\out\a.csv" with remoteDir "/in" gives "/in/a.csv"; a null
        /// fileName gives "/in/"; with no directory anywhere the result starts at "/".
        /// </summary>
        private string buildRemotePath(string fileName, string remoteDir = null) {
             // Make sure we end with a '/'
            if (String.IsNullOrEmpty(remoteDir))
            {
                if (String.IsNullOrEmpty(m_config.RemoteDir))
                    remoteDir = "/";
                else
                    remoteDir = m_config.RemoteDir;
            }
            if (!remoteDir.EndsWith("/"))
                remoteDir += "/";
            if (!String.IsNullOrEmpty(fileName))
                return remoteDir + Path.GetFileName(fileName);
            else
                return remoteDir;
        }

        /// <summary>
        /// Displays directory contents on the console.
        /// </summary>
        public void PrintDirList(string remoteDir = null)
        {
            // A null file name yields only the directory, with its trailing slash.
            remoteDir = buildRemotePath(null, remoteDir);
            var dir = m_innerClient.ListDirectory(remoteDir);
            
            foreach (var item in dir)
            {
                Console.WriteLine(item.FullName);
            }
        
        }

        /// <summary>
        /// Gets the wrapped ssh.net client
        /// </summary>
        public Renci.SshNet.SftpClient InnerClient
        {
            get
            {
                // Returns the live client, which is null before OpenConnection and after Dispose.
                return m_innerClient;
            }
        }

        /// <summary>
        /// Uploads a file to the remote server
        /// </summary>
        public void UploadFile(string localFile, string remoteDir = null, bool useTempExtension = true)
        {
            string remoteFileName = buildRemotePath(localFile, remoteDir);
            string uploadRemoteFileName = remoteFileName;
            
            // With the default, "/in/a.csv" is first written as "/in/a.csv.tmp".
            if (useTempExtension)
                uploadRemoteFileName += ".tmp";

            // The local file is opened before anything on the server is deleted, so a missing
            // local file fails with no remote change.
            using (FileStream fs = new FileStream(localFile, FileMode.Open, FileAccess.Read))
            {
                // A leftover upload target from an earlier attempt is removed before writing
                // again.
                if (m_innerClient.Exists(uploadRemoteFileName))
                    m_innerClient.DeleteFile(uploadRemoteFileName);
                // The final name is removed so the rename has a free target; between this and the
                // rename, no file exists under that name.
                if (useTempExtension && m_innerClient.Exists(remoteFileName))
                    m_innerClient.DeleteFile(remoteFileName);
                
                // Blocks on the wait handle; EndUploadFile then finishes the call and raises any
                // error from the transfer.
                IAsyncResult iar = m_innerClient.BeginUploadFile(fs, uploadRemoteFileName);
                using (WaitHandle wh = iar.AsyncWaitHandle)
                {
                    wh.WaitOne();
                }
                m_innerClient.EndUploadFile(iar);
                // The rename follows the completed upload, so the final name never shows a partial
                // file.
                if (useTempExtension)
                    m_innerClient.RenameFile(uploadRemoteFileName, remoteFileName);

            }
        }

        /// <summary>
        /// Uploads a file to the remote server. If file already exists, the upload operation resumes.
        /// In some occasions (different file size) non-atomic file replacement may occur
        /// </summary>
        public void UploadFileOrResume(string localFile, string remoteDir = null)
        {
            string remoteFileName = buildRemotePath(localFile, remoteDir);

            using (FileStream localStm = new FileStream(localFile, FileMode.Open, FileAccess.Read))
            {
                // Append opens or creates the remote file, and its Length is the number of bytes
                // already on the server.
                using (SftpFileStream remoteStm = m_innerClient.Open(remoteFileName, FileMode.Append, FileAccess.Write))
                {

                    const int bufferSize = 320000;
                    byte[] buffer = new byte[bufferSize];

                    // Resume transfer if required
                    if (remoteStm.Length > 0)
                    {
                        // Resume example: local 1,000,000 bytes and remote 640,000 seek to
                        // 640,000, then reads of 320,000 and 40,000 follow and a read of 0 ends
                        // the loop.
                        localStm.Seek(remoteStm.Length, SeekOrigin.Begin);
                    }

                    // Starting at 1 makes the loop run at least once.
                    int numBytesRead = 1;
                    while (numBytesRead > 0)
                    {
                        DateTime startTime = DateTime.Now;
                        numBytesRead = localStm.Read(buffer, 0, buffer.Length);

                        if (numBytesRead > 0)
                        {
                            remoteStm.Write(buffer, 0, numBytesRead);
                            // Remaining bytes times this chunk's ticks per byte: 40,000 left after
                            // a 320,000-byte chunk that took 10,000,000 ticks gives 1,250,000
                            // ticks, or 0.125 s.
                            long etr = Convert.ToInt64(Convert.ToDouble(localStm.Length - localStm.Position) * Convert.ToDouble((DateTime.Now - startTime).Ticks) / Convert.ToDouble(numBytesRead));
                            // The "p" format shows the written fraction as a percentage, such as
                            // 96.00 % at 960,000 of 1,000,000.
                            Debug.WriteLine(localStm.Position + " total bytes written (" + (Convert.ToDouble(localStm.Position)/Convert.ToDouble(localStm.Length)).ToString("p") + ", ETR: " + new TimeSpan(etr).ToString() + ")");
                        }
                    }
                    remoteStm.Close();
                }

            }
        }
    }
}
