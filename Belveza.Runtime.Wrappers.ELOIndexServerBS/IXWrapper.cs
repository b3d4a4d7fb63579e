using Belveza.Runtime.Wrappers.ELOIndexServerBS.Objects;
using EloixClient.IndexServer;

namespace Belveza.Runtime.Wrappers.ELOIndexServerBS
{
    /// <summary>
    /// Keyword lists and search terms of an index server connection.
    /// </summary>
    public class IXWrapper
    {
        private readonly IXConnection m_connection;

        public IXWrapper(IXConnection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// The entries of the keyword list of an index field.
        /// </summary>
        public ELOKeywordCollection GetKeywords(string field)
        {
            ELOKeywordCollection keywords = new ELOKeywordCollection();
            foreach (Keyword k in m_connection.CheckoutKeywordList(field).children ?? new Keyword[0])
                keywords.Add(new ELOKeyword { Text = k.text });
            return keywords;
        }

        /// <summary>
        /// At most max values of the index field that match pattern (* and ? as wildcards).
        /// </summary>
        public string[] GetSearchTerms(string pattern, string field, int max)
        {
            return m_connection.FindSearchTerms(field, pattern, max);
        }
    }
}
