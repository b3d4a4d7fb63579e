using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Belveza.Ftp4Elo.Configuration;

namespace Belveza.Ftp4Elo.ClientAPI
{
    /// <summary>
    /// Runs the data service of an import rule: picks the parameter set the document's values complete and
    /// queries its statement, the values bound as SQL parameters.
    /// </summary>
    public class DataServiceClient
    {
        private static readonly Regex m_placeholder = new Regex(@"\{[^}]+\}");
        private readonly DataServiceSettings m_settings;
        private readonly ServerConfig m_config;

        /// <param name="action">the import action the rule belongs to (the lookup does not need it)</param>
        /// <param name="config">the configuration holding the data source, or null for the one loaded</param>
        public DataServiceClient(ImportRule rule, Configuration.Action action, ServerConfig config)
        {
            m_settings = rule.DataServiceSettings;
            m_config = config ?? ServerConfig.GetInstance();
        }

        /// <summary>
        /// A parameter set with the values it takes from a document.
        /// </summary>
        public class CompiledParameterSet
        {
            public string Name { get; internal set; }

            /// <summary>
            /// The placeholders the document has no value for.
            /// </summary>
            public ICollection MissingParameters => Missing;

            internal List<string> Missing { get; } = new List<string>();

            internal SortedDictionary<string, string> Values { get; } = new SortedDictionary<string, string>();

            /// <summary>
            /// 0 when both are the same set with the same values.
            /// </summary>
            public int CompareTo(CompiledParameterSet other)
            {
                int result = String.CompareOrdinal(Name, other.Name);
                return result != 0 ? result : String.CompareOrdinal(Key, other.Key);
            }

            private string Key => String.Join("\n", Values.Select(v => v.Key + "=" + v.Value));
        }

        /// <summary>
        /// The first parameter set whose placeholders all have a value in values ("{Object.Property}" keys),
        /// else the one missing the fewest.
        /// </summary>
        /// <exception cref="InvalidOperationException">The rule has no parameter set.</exception>
        public CompiledParameterSet PreviewParameterSet(Dictionary<string, string> values)
        {
            CompiledParameterSet best = null;
            foreach (DataServiceParameterSet set in m_settings.ParameterSets)
            {
                CompiledParameterSet c = new CompiledParameterSet { Name = set.Name };
                foreach (Match m in m_placeholder.Matches(set.Statement))
                {
                    string value;
                    if (values.TryGetValue(m.Value, out value) && !String.IsNullOrEmpty(value))
                        c.Values[m.Value] = value;
                    else if (!c.Missing.Contains(m.Value))
                        c.Missing.Add(m.Value);
                }
                if (c.MissingParameters.Count == 0)
                    return c;
                if (best == null || c.MissingParameters.Count < best.MissingParameters.Count)
                    best = c;
            }
            if (best == null)
                throw new InvalidOperationException("The data service has no parameter set");
            return best;
        }

        /// <summary>
        /// Runs the statement of the parameter set setName on the data source, each placeholder bound as a
        /// parameter holding its value (text); the result table has the set's TableName (else its Name).
        /// </summary>
        public DataServiceResult QueryDataService(Dictionary<string, string> values, string setName)
        {
            DataServiceParameterSet set = m_settings.ParameterSets.First(s => s.Name == setName);
            Configuration.DataSource source = m_config.DataSources.GetByName(m_settings.DataSourceName);
            if (source == null)
                throw new InvalidOperationException("Unknown data source " + m_settings.DataSourceName);
            CYMEVEL.Data.Common.DataSource ds = new CYMEVEL.Data.Common.JdbcConnectionString(source.JdbcUrl).ToDataSource();
            if (!String.IsNullOrEmpty(source.Database))
                ds.DatabaseName = source.Database;
            if (!String.IsNullOrEmpty(source.UserName))
                ds.UserName = source.UserName;
            if (!String.IsNullOrEmpty(source.Password))
                ds.Password = source.Password;

            DataTable table = ds.Query(set.Statement, m_placeholder, m => values[m.Value]);
            table.TableName = set.TableName ?? set.Name;
            DataServiceResult result = new DataServiceResult();
            result.DataSet.Tables.Add(table);
            return result;
        }
    }

    public class DataServiceResult
    {
        public DataSet DataSet { get; } = new DataSet();
    }
}
