using System;
using System.Data.Common;
using CYMEVEL.Data.Common;
using Xunit;

namespace Configuration.Tests
{
    public class DataCommonTests
    {
        [Fact]
        public void JdbcUrlsOfEachKindGiveTheirDataSource()
        {
            DataSource pg = new JdbcConnectionString("jdbc:postgresql://db.local:5433/ddi?user=ddi&password=p%26w").ToDataSource();
            Assert.Equal((DataSourceKind.PostgreSQL, "db.local", 5433, "ddi", "ddi", "p&w"), (pg.Kind, pg.Server, pg.Port, pg.DatabaseName, pg.UserName, pg.Password));

            DataSource my = new JdbcConnectionString("jdbc:mysql://myhost/shop").ToDataSource();
            Assert.Equal((DataSourceKind.MySql, "myhost", 3306, "shop"), (my.Kind, my.Server, my.Port, my.DatabaseName));
            Assert.Equal(DataSourceKind.MariaDB, new JdbcConnectionString("jdbc:mariadb://h:3307/x").Kind);

            DataSource ms = new JdbcConnectionString(@"jdbc:sqlserver://sql1\SQLEXPRESS;databaseName=erp;user=sa;password=secret").ToDataSource();
            Assert.Equal((DataSourceKind.SqlServer, @"sql1\SQLEXPRESS", 1433, "erp", "sa", "secret"), (ms.Kind, ms.Server, ms.Port, ms.DatabaseName, ms.UserName, ms.Password));

            DataSource ora = new JdbcConnectionString("jdbc:oracle:thin:scott/tiger@orahost:1522:ORCL").ToDataSource();
            Assert.Equal((DataSourceKind.Oracle, "orahost", 1522, "ORCL", "scott", "tiger"), (ora.Kind, ora.Server, ora.Port, ora.DatabaseName, ora.UserName, ora.Password));
            Assert.Throws<NotSupportedException>(() => ora.CreateConnection());

            Assert.Throws<FormatException>(() => new JdbcConnectionString("jdbc:db2://h:50000/x"));
        }

        [Fact]
        public void PostgreSqlDataSourceRunsAQuery()
        {
            // The PostgreSQL server .ci/run starts on loopback (role and database "ddi").
            DataSource ds = new JdbcConnectionString("jdbc:postgresql://127.0.0.1:5432/ddi").ToDataSource();
            ds.UserName = "ddi";
            ds.Password = "ddi";
            using (DbConnection con = ds.CreateConnection())
            {
                con.Open();
                DbCommand cmd = con.CreateCommand();
                cmd.CommandText = "SELECT @a || 'b'";
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "a";
                p.Value = "a";
                cmd.Parameters.Add(p);
                Assert.Equal("ab", cmd.ExecuteScalar());
            }
        }
    }
}
