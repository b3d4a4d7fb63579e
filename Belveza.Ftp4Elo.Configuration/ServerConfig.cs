using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The server configuration (server.xml, its XmlSerializer form).
    /// </summary>
    public class ServerConfig
    {
        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(ServerConfig));
        private static ServerConfig m_instance = null;
        private bool m_isDirty = false;

        public ServerConfig()
        {
            m_instance = this;
        }

        /// <summary>
        /// An empty configuration bound to a file.
        /// </summary>
        public ServerConfig(string fileName) : this()
        {
            FileName = fileName;
        }

        /// <summary>
        /// The configuration created or loaded last.
        /// </summary>
        public static ServerConfig GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// True from SetDirty until the next Save.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty { get { return m_isDirty; } }

        public event EventHandler IsDirtyChanged;

        public void SetDirty()
        {
            setDirty(true);
        }

        private void setDirty(bool isDirty)
        {
            if (m_isDirty != isDirty)
            {
                m_isDirty = isDirty;
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The file Save writes.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        /// <summary>
        /// Keep the previous file as FileName + ".bak" on Save.
        /// </summary>
        [XmlIgnore]
        public bool AutoBackup { get; set; }

        /// <summary>
        /// The name of the server's functional role.
        /// </summary>
        public string FunctionalRole { get; set; }

        public ImportDirectories ImportDirectories { get; } = new ImportDirectories();

        [XmlArrayItem(typeof(Repository)), XmlArrayItem(typeof(SAPRepository))]
        public List<RepositoryBase> Repositories { get; } = new List<RepositoryBase>();

        public DataSources DataSources { get; } = new DataSources();

        public static ServerConfig FromFile(string fileName)
        {
            using (Stream s = File.OpenRead(fileName))
            {
                ServerConfig c = (ServerConfig)m_serializer.Deserialize(s);
                c.FileName = fileName;
                return c;
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));

            if (AutoBackup && File.Exists(FileName))
                File.Copy(FileName, FileName + ".bak", true);

            using (Stream s = File.Create(FileName))
            {
                m_serializer.Serialize(s, this);
            }
            setDirty(false);
        }

        /// <summary>
        /// Adds a copy of the job src under the alias dst with a new Id; false when src is missing
        /// or dst is empty or taken (unless overwrite, which replaces the job dst).
        /// </summary>
        public bool CopyImportDir(string src, string dst, bool overwrite)
        {
            ImportDir source = ImportDirectories.GetByAliasName(src);
            ImportDir existing = ImportDirectories.GetByAliasName(dst);

            if (source == null || String.IsNullOrEmpty(dst) || (existing != null && !overwrite))
                return false;

            if (existing != null)
                ImportDirectories.Remove(existing);

            ImportDir copy = (ImportDir)source.Clone();
            copy.Id = Guid.NewGuid().ToString();
            copy.Alias = dst;
            ImportDirectories.Add(copy);
            return true;
        }
    }
}
