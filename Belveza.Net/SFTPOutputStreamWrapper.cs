using System.IO;

namespace Belveza.Net
{
    /// <summary>
    /// Writes what an SFTP download receives into a .NET stream
    /// </summary>
    public class SFTPOutputStreamWrapper : Tamir.SharpSsh.java.io.OutputStream
    {
        private Stream m_stream = null;

        public SFTPOutputStreamWrapper(Stream stm)
        {
            m_stream = stm;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            m_stream.Flush();
        }
    }
}
