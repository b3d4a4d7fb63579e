// Stand-in for the ELO index server connection (EloixClient.IndexServer): an archive held in memory, with
// its keyword lists and its entries, whose index field values are the terms a search finds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EloixClient.IndexServer
{
    /// <summary>
    /// A keyword of a keyword list; a list is a keyword whose children are its entries.
    /// </summary>
    public class Keyword
    {
        public string id;

        public string text;

        public Keyword[] children;
    }

    public class IXConnection
    {
        private readonly Dictionary<string, Keyword> m_keywordLists = new Dictionary<string, Keyword>(StringComparer.OrdinalIgnoreCase);
        private readonly List<Sord> m_sords = new List<Sord>();

        /// <summary>
        /// Stores the keyword list, replacing the list with the same id.
        /// </summary>
        public void CheckinKeywordList(Keyword list)
        {
            m_keywordLists[list.id] = list;
        }

        /// <exception cref="KeyNotFoundException">No list has that id.</exception>
        public Keyword CheckoutKeywordList(string id)
        {
            Keyword list;
            if (!m_keywordLists.TryGetValue(id, out list))
                throw new KeyNotFoundException("Keyword list not found: " + id);
            return list;
        }

        /// <summary>
        /// Stores the entry; its index fields (objKeys) become searchable.
        /// </summary>
        public void CheckinSord(Sord sord)
        {
            m_sords.Add(sord);
        }

        /// <summary>
        /// The distinct values of index field keyName among the entries that match pattern (* any text,
        /// ? one character, ignoring case), sorted, at most max.
        /// </summary>
        public string[] FindSearchTerms(string keyName, string pattern, int max)
        {
            Regex match = new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            return m_sords.Where(s => s.objKeys != null).SelectMany(s => s.objKeys)
                .Where(k => String.Compare(k.name, keyName, true) == 0 && k.data != null).SelectMany(k => k.data)
                .Where(d => d != null && match.IsMatch(d)).Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(d => d, StringComparer.CurrentCultureIgnoreCase).Take(max).ToArray();
        }
    }
}
