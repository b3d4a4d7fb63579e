using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belveza.Ftp4Elo.Configuration
{
    /// <summary>
    /// The JSON configuration files (NAME.json) of a folder: read when first asked for, changed in memory
    /// and written back by Save.
    /// </summary>
    public class JsonConfigStore
    {
        private static JsonConfigStore m_singleton;
        private readonly Dictionary<string, JToken> m_documents = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> m_changed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public JsonConfigStore(string path)
        {
            Path = path;
        }

        /// <summary>
        /// The store of the config folder.
        /// </summary>
        public static JsonConfigStore GetSingleton()
        {
            return m_singleton ?? (m_singleton = new JsonConfigStore(Ftp4EloGlobals.ConfigPath));
        }

        public string Path { get; private set; }

        /// <summary>
        /// The names of the files (without .json) and of the documents set but not saved yet.
        /// </summary>
        public IEnumerable<string> Names
        {
            get
            {
                return (Directory.Exists(Path) ? Directory.GetFiles(Path, "*.json").Select(f => System.IO.Path.GetFileNameWithoutExtension(f)) : new string[0])
                    .Concat(m_changed).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n);
            }
        }

        /// <summary>
        /// The document of that name, or null when there is none.
        /// </summary>
        public JToken Get(string name)
        {
            JToken doc;
            if (!m_documents.TryGetValue(name, out doc))
            {
                string file = fileOf(name);
                doc = File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null;
                m_documents[name] = doc;
            }
            return doc;
        }

        /// <summary>
        /// Replaces the document of that name; it is written by the next Save.
        /// </summary>
        public void Set(string name, JToken value)
        {
            m_documents[name] = value;
            m_changed.Add(name);
            setDirty(true);
        }

        public bool IsDirty { get; private set; }

        public event EventHandler IsDirtyChanged;

        /// <summary>
        /// Writes the changed documents.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path);
            foreach (string name in m_changed)
                File.WriteAllText(fileOf(name), m_documents[name].ToString(Formatting.Indented));
            m_changed.Clear();
            setDirty(false);
        }

        private string fileOf(string name)
        {
            return System.IO.Path.Combine(Path, name + ".json");
        }

        private void setDirty(bool isDirty)
        {
            if (IsDirty != isDirty)
            {
                IsDirty = isDirty;
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
