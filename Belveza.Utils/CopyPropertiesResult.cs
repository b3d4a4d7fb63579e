using System;
using System.Collections.Generic;

namespace Belveza.Utils
{
    /// <summary>
    /// Outcome of TypeExtensions.CopyProperties: the properties that failed, with their exception,
    /// and the source properties the destination does not have.
    /// </summary>
    public class CopyPropertiesResult
    {
        private Dictionary<string, Exception> m_errorProperties = new Dictionary<string, Exception>();
        private List<string> m_missingProperties = new List<string>();

        public Dictionary<string, Exception> ErrorProperties { get { return m_errorProperties; } }

        public List<string> MissingProperties { get { return m_missingProperties; } }
    }
}
