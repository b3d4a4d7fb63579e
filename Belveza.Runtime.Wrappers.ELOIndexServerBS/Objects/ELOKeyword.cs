using System.Collections.Generic;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects
{
    /// <summary>
    /// An entry of a keyword list.
    /// </summary>
    public class ELOKeyword
    {
        public string Text { get; set; }
    }

    public class ELOKeywordCollection : List<ELOKeyword>
    {
    }
}
