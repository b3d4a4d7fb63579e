using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// An import job: a watched folder and what is done with its files.
    /// </summary>
    public class ImportDir : ICloneable
    {
        private static readonly XmlSerializer m_serializer = new XmlSerializer(typeof(ImportDir));
        private List<Action> m_actions = new List<Action>();

        /// <summary>
        /// A new job gets a new Id.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string Alias { get; set; }

        public bool Enabled { get; set; }

        public string Path { get; set; }

        public string RepositoryID { get; set; }

        public string SAPRepositoryID { get; set; }

        public string Description { get; set; }

        public DateTime? LastModified { get; set; }

        public List<Action> Actions => m_actions;

        /// <summary>
        /// A copy with its own action list.
        /// </summary>
        public object Clone()
        {
            ImportDir copy = (ImportDir)MemberwiseClone();
            copy.m_actions = new List<Action>(m_actions);
            return copy;
        }

        /// <summary>
        /// Reads a job that Save wrote.
        /// </summary>
        public static ImportDir FromFile(string fileName)
        {
            using (Stream s = File.OpenRead(fileName))
            {
                return (ImportDir)m_serializer.Deserialize(s);
            }
        }

        /// <summary>
        /// Writes the job alone, in its server.xml form.
        /// </summary>
        public void Save(string fileName)
        {
            using (Stream s = File.Create(fileName))
            {
                m_serializer.Serialize(s, this);
            }
        }

        public override string ToString()
        {
            return Alias;
        }
    }

    /// <summary>
    /// The import jobs of a <see cref="ServerConfig"/>.
    /// </summary>
    public class ImportDirectories : List<ImportDir>
    {
        /// <summary>
        /// The job with that alias (ignoring case), or null.
        /// </summary>
        public ImportDir GetByAliasName(string alias)
        {
            return Find(i => String.Compare(i.Alias, alias, true) == 0);
        }

        /// <summary>
        /// The jobs matching every filter given: the alias (ignoring case), a part of the
        /// description (ignoring case), modified on or after lastModified, having an action
        /// of that type name (ignoring case).
        /// </summary>
        public IEnumerable<ImportDir> Filter(string alias, string description, DateTime? lastModified, string importAction)
        {
            return this.Where(i => (String.IsNullOrEmpty(alias) || String.Compare(i.Alias, alias, true) == 0)
                && (String.IsNullOrEmpty(description) || (i.Description ?? "").IndexOf(description, StringComparison.OrdinalIgnoreCase) >= 0)
                && (!lastModified.HasValue || i.LastModified >= lastModified)
                && (String.IsNullOrEmpty(importAction) || i.Actions.Any(a => String.Compare(a.GetType().Name, importAction, true) == 0)));
        }
    }
}
