using System;
using System.Globalization;

namespace Belveza.ECM.Formats.Xml
{
    /// <summary>
    /// A named value of a meta document, kept as text with its type.
    /// </summary>
    public class XMLMetaKey
    {
        private static readonly CultureInfo m_us = new CultureInfo("en-US");

        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// "String", "Date" (yyyyMMdd), "Integer" or "Decimal" (en-US format).
        /// </summary>
        public string Type { get; set; } = "String";

        /// <summary>
        /// The typed value; setting it writes Value and Type (string arrays are joined with '¶').
        /// </summary>
        public object NativeValue
        {
            get
            {
                switch (Type)
                {
                    case "Date": return DateTime.ParseExact(Value, "yyyyMMdd", m_us);
                    case "Integer": return Int64.Parse(Value, m_us);
                    case "Decimal": return Decimal.Parse(Value, m_us);
                    default: return Value;
                }
            }
            set
            {
                Type = "String";
                Value = Convert.ToString(value, m_us);

                if (value is DateTime)
                {
                    Type = "Date";
                    Value = ((DateTime)value).ToString("yyyyMMdd");
                }
                else if (value is int || value is long || value is short)
                    Type = "Integer";
                else if (value is double || value is decimal || value is float)
                    Type = "Decimal";
                else if (value is string[])
                    Value = String.Join("¶", (string[])value);
            }
        }
    }
}
