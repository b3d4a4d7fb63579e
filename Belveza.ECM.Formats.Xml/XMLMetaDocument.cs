using Belveza.Parsers.Expressions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Belveza.ECM.Formats.Xml
{
    /// <summary>
    /// The meta document written beside an imported file:
    /// &lt;document guid shortname date maskid filename altfile&gt;&lt;memo/&gt;&lt;metadata&gt;&lt;key name value type/&gt;...&lt;/metadata&gt;
    /// &lt;tables&gt;&lt;table name&gt;&lt;row&gt;&lt;key/&gt;...&lt;/row&gt;&lt;/table&gt;&lt;/tables&gt;&lt;docfile name/&gt;&lt;/document&gt;
    /// </summary>
    public class XMLMetaDocument
    {
        private static readonly string[] m_dateFormats = { "yyyyMMdd", "yyyyMMddHHmm", "yyyyMMddHHmmss" };

        public List<XMLMetaKey> Metadata { get; } = new List<XMLMetaKey>();

        public List<XMLMetaTable> Tables { get; } = new List<XMLMetaTable>();

        public Guid Guid { get; set; }

        public string ShortName { get; set; }

        /// <summary>
        /// The document date in ISO form (yyyyMMdd, optionally followed by HHmm or HHmmss).
        /// </summary>
        public string DateString { get; set; }

        public string MaskId { get; set; }

        public string Memo { get; set; }

        /// <summary>
        /// The file's readable name, when FileName is the name it has on disk.
        /// </summary>
        public string AltFile { get; set; }

        public string FileName { get; set; }

        public string DocFile { get; set; }

        /// <summary>
        /// DateString as a date (null when empty or not in ISO form).
        /// </summary>
        public DateTime? Date
        {
            get
            {
                DateTime d;
                return DateTime.TryParseExact(DateString, m_dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
            }
            set
            {
                DateString = value?.ToString(value.Value.TimeOfDay == TimeSpan.Zero ? "yyyyMMdd" : "yyyyMMddHHmmss");
            }
        }

        /// <summary>
        /// Gives the document a new Guid if it has none.
        /// </summary>
        public void EnsureGuid()
        {
            if (Guid == Guid.Empty)
                Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Sets the key of that name (ignoring case), adding it if missing.
        /// </summary>
        public void SetMetaKey(string name, object value)
        {
            XMLMetaKey key = Metadata.Find(k => String.Compare(k.Name, name, true) == 0);

            if (key == null)
            {
                key = new XMLMetaKey() { Name = name };
                Metadata.Add(key);
            }

            key.NativeValue = value;
        }

        /// <summary>
        /// Adds the typed key values, named "{Name}", to values (or to a new dictionary when null).
        /// </summary>
        public ExpressionDictionary GetExpressionDictionary(ExpressionDictionary values)
        {
            ExpressionDictionary result = values ?? new ExpressionDictionary();

            foreach (XMLMetaKey k in Metadata)
                result["{" + k.Name + "}"] = k.NativeValue;

            return result;
        }

        public void Save(string file)
        {
            new XDocument(new XElement("document",
                Guid == Guid.Empty ? null : new XAttribute("guid", Guid),
                Attr("shortname", ShortName), Attr("date", DateString), Attr("maskid", MaskId),
                Attr("filename", FileName), Attr("altfile", AltFile),
                Memo == null ? null : new XElement("memo", Memo),
                new XElement("metadata", Metadata.Select(ToXml)),
                Tables.Count == 0 ? null : new XElement("tables", Tables.Select(t => new XElement("table", Attr("name", t.Name),
                    t.Rows.Select(r => new XElement("row", r.Values.Select(ToXml)))))),
                DocFile == null ? null : new XElement("docfile", new XAttribute("name", DocFile)))).Save(file);
        }

        public static XMLMetaDocument FromFile(string file)
        {
            using (Stream s = File.OpenRead(file))
            {
                return FromStream(s, null, false, false);
            }
        }

        /// <param name="settings">reader settings, or null for the defaults</param>
        /// <param name="ensureGuid">give the document a new Guid if it has none</param>
        /// <param name="closeStream">close the stream after reading</param>
        public static XMLMetaDocument FromStream(Stream stream, XmlReaderSettings settings, bool ensureGuid, bool closeStream)
        {
            XElement e;

            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                e = XElement.Load(reader);
            }

            if (closeStream)
                stream.Close();

            XMLMetaDocument d = new XMLMetaDocument()
            {
                Guid = (Guid?)e.Attribute("guid") ?? Guid.Empty,
                ShortName = (string)e.Attribute("shortname"),
                DateString = (string)e.Attribute("date"),
                MaskId = (string)e.Attribute("maskid"),
                FileName = (string)e.Attribute("filename"),
                AltFile = (string)e.Attribute("altfile"),
                Memo = (string)e.Element("memo"),
                DocFile = (string)e.Element("docfile")?.Attribute("name"),
            };

            d.Metadata.AddRange(e.Elements("metadata").Elements("key").Select(FromXml));

            foreach (XElement t in e.Elements("tables").Elements("table"))
            {
                XMLMetaTable table = new XMLMetaTable() { Name = (string)t.Attribute("name") };

                foreach (XElement r in t.Elements("row"))
                {
                    XMLMetaTableRow row = new XMLMetaTableRow();
                    row.Values.AddRange(r.Elements("key").Select(FromXml));
                    table.Rows.Add(row);
                }

                d.Tables.Add(table);
            }

            if (ensureGuid)
                d.EnsureGuid();

            return d;
        }

        private static XAttribute Attr(string name, string value)
        {
            return value == null ? null : new XAttribute(name, value);
        }

        private static XElement ToXml(XMLMetaKey k)
        {
            return new XElement("key", Attr("name", k.Name), Attr("value", k.Value), Attr("type", k.Type));
        }

        private static XMLMetaKey FromXml(XElement k)
        {
            return new XMLMetaKey() { Name = (string)k.Attribute("name"), Value = (string)k.Attribute("value"), Type = (string)k.Attribute("type") ?? "String" };
        }
    }
}
