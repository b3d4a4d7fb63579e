// Stand-in for SharpSSH's jsch SFTP channel and session (Tamir.SharpSsh.jsch), handing on to SSH.NET's SftpClient.
using Renci.SshNet;

namespace Tamir.SharpSsh.jsch
{
    /// <summary>
    /// The SFTP channel of an open connection; relative paths resolve against its current directory.
    /// </summary>
    public class ChannelSftp
    {
        public const int OVERWRITE = 0;

        private readonly SftpClient m_client;

        internal ChannelSftp(SftpClient client)
        {
            m_client = client;
        }

        public void cd(java.String path)
        {
            m_client.ChangeDirectory(path.ToString());
        }

        public void get(java.String src, java.io.OutputStream dst)
        {
            m_client.DownloadFile(src.ToString(), dst);
        }

        public void put(java.io.InputStream src, java.String dst, int mode)
        {
            m_client.UploadFile(src, dst.ToString(), mode == OVERWRITE);
        }
    }

    /// <summary>
    /// The SSH session an open connection runs on.
    /// </summary>
    public class Session
    {
        internal Session()
        {
        }
    }
}
