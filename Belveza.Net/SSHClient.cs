using Tamir.SharpSsh.jsch;

namespace Belveza.Net
{
    /// <summary>
    /// SSH client on the session of an open SFTP connection
    /// </summary>
    public class SSHClient
    {
        private Session m_session = null;

        public SSHClient(Session session)
        {
            m_session = session;
        }
    }
}
