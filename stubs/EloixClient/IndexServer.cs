// Stand-in for the ELO index server client's data objects (EloixClient.IndexServer): an archive
// entry (Sord) with its index fields (ObjKey) and its document version (DocVersion), as plain
// data with the fields this project reads.
namespace EloixClient.IndexServer
{
    /// <summary>
    /// An archive entry.
    /// </summary>
    public class Sord
    {
        public string guid;

        public string name;

        public string desc;

        /// <summary>
        /// Name of the entry's keywording form (mask).
        /// </summary>
        public string maskName;

        /// <summary>
        /// The entry's date in ISO form, e.g. "20240131".
        /// </summary>
        public string XDateIso;

        public ObjKey[] objKeys;

        public DocVersion docVersion;
    }

    /// <summary>
    /// An index field of an entry: its name, kind and values.
    /// </summary>
    public class ObjKey
    {
        public string name;

        /// <summary>
        /// One of the <see cref="ObjKeyType"/> constants.
        /// </summary>
        public int type;

        public string[] data;
    }

    /// <summary>
    /// Kinds of index fields.
    /// </summary>
    public static class ObjKeyType
    {
        /// <summary>
        /// A field the user types in.
        /// </summary>
        public const int EDIT = 0;
    }

    /// <summary>
    /// A version of an entry's document file.
    /// </summary>
    public class DocVersion
    {
        /// <summary>
        /// The URL the file is downloaded from.
        /// </summary>
        public string url;

        /// <summary>
        /// The file's extension, e.g. "pdf".
        /// </summary>
        public string ext;
    }
}
