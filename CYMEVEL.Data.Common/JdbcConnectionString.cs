/*
 * Parses a JDBC URL by trying three regexes in turn; the first match fixes Kind and yields host,
 * port and database, with a kind-specific default port when none is given. URL parameters go into
 * a case-insensitive dictionary, from which only user and password are taken for every kind, plus
 * SQL Server's database, server and port overrides. An empty host becomes localhost.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CYMEVEL.Data.Common
{
    /// <summary>
    /// A JDBC URL taken apart: jdbc:postgresql://host:port/db, jdbc:mysql:// and jdbc:mariadb:// alike,
    /// jdbc:sqlserver://host:port;databaseName=db and jdbc:oracle:thin:[user/password]@host:port:sid (or @//host:port/service).
    /// User and password given in the URL's parameters are taken too.
    /// </summary>
    public class JdbcConnectionString
    {
        static readonly Regex s_hostDb = new Regex(@"^jdbc:(postgresql|mysql|mariadb)://([^/:?;]*)(?::(\d+))?(?:/([^?;]*))?(?:[?;](.*))?$", RegexOptions.IgnoreCase);
        static readonly Regex s_sqlServer = new Regex(@"^jdbc:sqlserver://([^;:]*)(?::(\d+))?(?:;(.*))?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Groups are user and password before '@', host, port, and the SID or service after ':' or
        /// '/'; e.g. "jdbc:oracle:thin:u/p@h:1521:orcl" gives host h, port 1521, database orcl.
        /// </summary>
        static readonly Regex s_oracle = new Regex(@"^jdbc:oracle:thin:(?:([^/@]*)/([^@]*))?@(?://)?([^:/]+)(?::(\d+))?[:/](.+)$", RegexOptions.IgnoreCase);

        /// <exception cref="FormatException">The URL is none of the known kinds.</exception>
        public JdbcConnectionString(string url)
        {
            Url = url;
            Match m;
            Dictionary<string, string> props = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if ((m = s_hostDb.Match(url ?? "")).Success)
            {
                Kind = m.Groups[1].Value.ToLower() == "postgresql" ? DataSourceKind.PostgreSQL : m.Groups[1].Value.ToLower() == "mysql" ? DataSourceKind.MySql : DataSourceKind.MariaDB;
                Server = m.Groups[2].Value;
                Port = port(m.Groups[3].Value, Kind == DataSourceKind.PostgreSQL ? 5432 : 3306);
                // The path is percent-decoded, so "my%20db" becomes "my db".
                DatabaseName = Uri.UnescapeDataString(m.Groups[4].Value);
                readProperties(m.Groups[5].Value, '&', props);
            }
            else if ((m = s_sqlServer.Match(url ?? "")).Success)
            {
                Kind = DataSourceKind.SqlServer;
                Server = m.Groups[1].Value;
                Port = port(m.Groups[2].Value, 1433);
                readProperties(m.Groups[3].Value, ';', props);
                string value;
                // databaseName wins when both keys are present.
                if (props.TryGetValue("databaseName", out value) || props.TryGetValue("database", out value))
                    DatabaseName = value;
                // These parameters override the host and port from the URL; a non-numeric
                // portNumber makes Int32.Parse throw FormatException.
                if (props.TryGetValue("serverName", out value))
                    Server = value;
                if (props.TryGetValue("portNumber", out value))
                    Port = port(value, Port);
            }
            else if ((m = s_oracle.Match(url ?? "")).Success)
            {
                Kind = DataSourceKind.Oracle;
                Server = m.Groups[3].Value;
                Port = port(m.Groups[4].Value, 1521);
                DatabaseName = m.Groups[5].Value;
                if (m.Groups[1].Success)
                {
                    props["user"] = m.Groups[1].Value;
                    props["password"] = m.Groups[2].Value;
                }
            }
            else
                throw new FormatException("Unknown JDBC URL: " + url);

            if (String.IsNullOrEmpty(Server))
                Server = "localhost";
            string user, password;
            if (props.TryGetValue("user", out user))
                UserName = user;
            if (props.TryGetValue("password", out password))
                Password = password;
        }

        public string Url { get; private set; }

        public DataSourceKind Kind { get; private set; }

        public string Server { get; private set; }

        public int Port { get; private set; }

        public string DatabaseName { get; private set; }

        public string UserName { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// A new data source with the parts of this URL.
        /// </summary>
        public DataSource ToDataSource()
        {
            return new DataSource { Kind = Kind, Server = Server, Port = Port, DatabaseName = DatabaseName, UserName = UserName, Password = Password };
        }

        private static int port(string text, int defaultPort)
        {
            // The regexes only let digits through, but too many of them, e.g. "99999999999", still
            // make Int32.Parse throw OverflowException.
            return String.IsNullOrEmpty(text) ? defaultPort : Int32.Parse(text);
        }

        private static void readProperties(string text, char separator, Dictionary<string, string> props)
        {
            // Pairs without '=' or with an empty key are skipped, and a repeated key, compared
            // ignoring case, overwrites the earlier one. Only '&'-separated values are
            // percent-decoded; SQL Server's ';' values stay as written.
            foreach (string pair in text.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                if (i > 0)
                    props[pair.Substring(0, i).Trim()] = separator == '&' ? Uri.UnescapeDataString(pair.Substring(i + 1)) : pair.Substring(i + 1);
            }
        }
    }
}
