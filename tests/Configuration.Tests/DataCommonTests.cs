/*
 * Checks how JDBC-style URLs become DataSource settings, and how a DataSource runs a query with
 * named placeholders. The first test parses one URL for each supported database kind. It compares
 * kind, server, port, database, user and password, including the default port when the URL leaves
 * it out. The second test needs a live PostgreSQL server on loopback and binds placeholder values
 * that a regex finds in the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using CYMEVEL.Data.Common;
using Xunit;

namespace Configuration.Tests
{
    public class DataCommonTests
    {
        [Fact]
        public void JdbcUrlsOfEachKindGiveTheirDataSource()
        {
            // Values in the query string are percent-decoded, so p%26w becomes the password p&w.
            DataSource pg = new JdbcConnectionString("jdbc:postgresql://db.local:5433/ddi?user=ddi&password=p%26w").ToDataSource();
            Assert.Equal((DataSourceKind.PostgreSQL, "db.local", 5433, "ddi", "ddi", "p&w"), (pg.Kind, pg.Server, pg.Port, pg.DatabaseName, pg.UserName, pg.Password));

            // This URL has no port, so the MySQL default 3306 is expected.
            DataSource my = new JdbcConnectionString("jdbc:mysql://myhost/shop").ToDataSource();
            Assert.Equal((DataSourceKind.MySql, "myhost", 3306, "shop"), (my.Kind, my.Server, my.Port, my.DatabaseName));
            Assert.Equal(DataSourceKind.MariaDB, new JdbcConnectionString("jdbc:mariadb://h:3307/x").Kind);

            // In the SQL Server form the instance name stays part of Server after the backslash,
            // settings follow as semicolon-separated key=value pairs, and the port defaults to
            // 1433.
            DataSource ms = new JdbcConnectionString(@"jdbc:sqlserver://sql1\SQLEXPRESS;databaseName=erp;user=sa;password=secret").ToDataSource();
            Assert.Equal((DataSourceKind.SqlServer, @"sql1\SQLEXPRESS", 1433, "erp", "sa", "secret"), (ms.Kind, ms.Server, ms.Port, ms.DatabaseName, ms.UserName, ms.Password));

            // The Oracle thin form is user/password@host:port:SID. It parses fully, but opening a
            // connection for this kind is expected to throw.
            DataSource ora = new JdbcConnectionString("jdbc:oracle:thin:scott/tiger@orahost:1522:ORCL").ToDataSource();
            Assert.Equal((DataSourceKind.Oracle, "orahost", 1522, "ORCL", "scott", "tiger"), (ora.Kind, ora.Server, ora.Port, ora.DatabaseName, ora.UserName, ora.Password));
            Assert.Throws<NotSupportedException>(() => ora.CreateConnection());

            // An unknown subprotocol is already rejected by the constructor, not later by
            // ToDataSource.
            Assert.Throws<FormatException>(() => new JdbcConnectionString("jdbc:db2://h:50000/x"));
        }

        [Fact]
        public void PostgreSqlQueryBindsPlaceholdersTypedByTheirUse()
        {
            // The PostgreSQL server .ci/run starts on loopback (role and database "ddi").
            DataSource ds = new JdbcConnectionString("jdbc:postgresql://127.0.0.1:5432/ddi").ToDataSource();
            ds.UserName = "ddi";
            ds.Password = "ddi";
            // Every value is handed over as a string. The string '42' still has to match the
            // integer column no, and 'b' has to concatenate, so each placeholder must get its type
            // from where it is used in the SQL.
            DataTable result = ds.Query("SELECT s || {b} FROM (VALUES (42, 'a')) AS v(no, s) WHERE no = {no} AND s = {s}", new Regex(@"\{(\w+)\}"),
                m => new Dictionary<string, object> { ["b"] = "b", ["no"] = "42", ["s"] = "a" }[m.Groups[1].Value]);
            Assert.Equal("ab", result.Rows.Cast<DataRow>().Single()[0]);
        }
    }
}
