using System.Collections.Generic;

namespace Belveza.ECM.Formats.Xml
{
    /// <summary>
    /// A named table of a meta document.
    /// </summary>
    public class XMLMetaTable
    {
        public string Name { get; set; }

        public List<XMLMetaTableRow> Rows { get; } = new List<XMLMetaTableRow>();
    }

    /// <summary>
    /// A row of an <see cref="XMLMetaTable"/>: its keys.
    /// </summary>
    public class XMLMetaTableRow
    {
        public List<XMLMetaKey> Values { get; } = new List<XMLMetaKey>();
    }
}
