// Stand-in for SharpSSH's Sftp class (Tamir.SharpSsh), handing on to SSH.NET's SftpClient.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;
using Tamir.SharpSsh.jsch;

namespace Tamir.SharpSsh
{
    /// <summary>
    /// An SFTP connection that logs in with the identity (private key) files added, or else with the password.
    /// </summary>
    public class Sftp
    {
        private readonly string m_host;
        private readonly string m_user;
        private readonly List<PrivateKeyFile> m_keys = new List<PrivateKeyFile>();
        private SftpClient m_client;

        public Sftp(string host, string user)
        {
            m_host = host;
            m_user = user;
        }

        public string Password { get; set; }

        public ChannelSftp SftpChannel { get; private set; }

        public jsch.Session Session { get; private set; }

        public void AddIdentityFile(string privateKeyFile)
        {
            m_keys.Add(new PrivateKeyFile(privateKeyFile));
        }

        public void AddIdentityFile(string privateKeyFile, string passphrase)
        {
            m_keys.Add(new PrivateKeyFile(privateKeyFile, passphrase));
        }

        /// <summary>
        /// Connects to the SSH port 22.
        /// </summary>
        public void Connect()
        {
            Connect(22);
        }

        public void Connect(int port)
        {
            AuthenticationMethod auth = m_keys.Count > 0
                ? (AuthenticationMethod)new PrivateKeyAuthenticationMethod(m_user, m_keys.ToArray())
                : new PasswordAuthenticationMethod(m_user, Password ?? "");
            m_client = new SftpClient(new ConnectionInfo(m_host, port, m_user, auth));
            m_client.Connect();
            SftpChannel = new ChannelSftp(m_client);
            Session = new jsch.Session();
        }

        /// <summary>
        /// Downloads a remote file (relative to the channel's current directory) to a local file.
        /// </summary>
        public void Get(string fromFilePath, string toFilePath)
        {
            using (FileStream stm = File.Create(toFilePath))
            {
                m_client.DownloadFile(fromFilePath, stm);
            }
        }

        /// <summary>
        /// Uploads a local file to a remote path, replacing an existing file.
        /// </summary>
        public void Put(string fromFilePath, string toFilePath)
        {
            using (FileStream stm = File.OpenRead(fromFilePath))
            {
                m_client.UploadFile(stm, toFilePath, true);
            }
        }

        public void Mkdir(string directory)
        {
            m_client.CreateDirectory(directory);
        }

        /// <summary>
        /// The names of the entries in a remote directory, without "." and "..".
        /// </summary>
        public ArrayList GetFileList(string path)
        {
            ArrayList list = new ArrayList();
            foreach (var entry in m_client.ListDirectory(path))
            {
                if (entry.Name != "." && entry.Name != "..")
                    list.Add(entry.Name);
            }
            return list;
        }

        public void Close()
        {
            if (m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
            foreach (PrivateKeyFile key in m_keys)
                key.Dispose();
            m_keys.Clear();
        }
    }
}
