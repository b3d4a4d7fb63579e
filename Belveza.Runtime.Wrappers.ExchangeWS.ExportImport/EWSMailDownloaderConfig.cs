namespace Belveza.Runtime.Wrappers.ExchangeWS.ExportImport
{
    /// <summary>
    /// Where and how mails are exported; the exporter reads it at each mail, so it may change after the exporter is fetched.
    /// </summary>
    public class EWSMailDownloaderConfig
    {
        internal bool m_writeMetaFiles = false;
        internal string m_targetDir = null;

        /// <summary>
        /// Whether an XML meta document is written beside each .eml.
        /// </summary>
        public void setWriteMetaFiles(bool writeMetaFiles)
        {
            m_writeMetaFiles = writeMetaFiles;
        }

        public void setTargetDir(string targetDir)
        {
            m_targetDir = targetDir;
        }
    }
}
