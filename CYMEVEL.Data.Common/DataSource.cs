using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace CYMEVEL.Data.Common
{
    /// <summary>
    /// The kind of database a <see cref="DataSource"/> points at.
    /// </summary>
    public enum DataSourceKind
    {
        PostgreSQL,
        MySql,
        MariaDB,
        SqlServer,
        Oracle
    }

    /// <summary>
    /// A database reached by host, port and database name, with the credentials to log on.
    /// </summary>
    public class DataSource
    {
        public DataSourceKind Kind { get; set; }

        public string Server { get; set; }

        public int Port { get; set; }

        public string DatabaseName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// A new, closed connection to this data source through the provider of its kind.
        /// </summary>
        public DbConnection CreateConnection()
        {
            switch (Kind)
            {
                case DataSourceKind.PostgreSQL:
                    return new Npgsql.NpgsqlConnection(new Npgsql.NpgsqlConnectionStringBuilder { Host = Server, Port = Port, Database = DatabaseName, Username = UserName, Password = Password }.ConnectionString);
                case DataSourceKind.MySql:
                case DataSourceKind.MariaDB:
                    return new MySqlConnector.MySqlConnection(new MySqlConnector.MySqlConnectionStringBuilder { Server = Server, Port = (uint)Port, Database = DatabaseName, UserID = UserName, Password = Password }.ConnectionString);
                case DataSourceKind.SqlServer:
                    var sb = new SqlConnectionStringBuilder { DataSource = Port > 0 ? Server + "," + Port : Server, UserID = UserName ?? "", Password = Password ?? "" };
                    if (!String.IsNullOrEmpty(DatabaseName))
                        sb.InitialCatalog = DatabaseName;
                    return new SqlConnection(sb.ConnectionString);
                default:
                    throw new NotSupportedException("No database provider for " + Kind);
            }
        }

        /// <summary>
        /// Runs the SQL; each placeholder match that valueOf gives a value for is bound as a parameter,
        /// the others stay as written.
        /// </summary>
        public DataTable Query(string sql, Regex placeholder, Func<Match, object> valueOf)
        {
            using (DbConnection connection = CreateConnection())
            using (DbCommand command = connection.CreateCommand())
            {
                command.CommandText = placeholder.Replace(sql, m =>
                {
                    object value = valueOf(m);
                    if (value == null)
                        return m.Value;
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + command.Parameters.Count;
                    parameter.Value = value;
                    // Sent untyped, PostgreSQL takes the parameter's type from where it is used (as MariaDB and SQL Server convert).
                    if (value is string && parameter is Npgsql.NpgsqlParameter npgsqlParameter)
                        npgsqlParameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
                    command.Parameters.Add(parameter);
                    return parameter.ParameterName;
                });
                connection.Open();
                DataTable result = new DataTable();
                using (DbDataReader reader = command.ExecuteReader())
                    result.Load(reader);
                return result;
            }
        }

        public override string ToString()
        {
            return Kind + "://" + Server + (Port > 0 ? ":" + Port : "") + "/" + DatabaseName;
        }
    }

    /// <summary>
    /// A list of data sources to choose from.
    /// </summary>
    public class DataSourceList : List<DataSource>
    {
    }
}
