/*
 * Integration tests of the keywording data service against a local PostgreSQL database. Each test
 * gets a fresh table of customer rows and configures parameter sets whose SQL holds placeholders
 * for business object fields. The tests check which set is picked, how its values are compared and
 * bound, and how a chosen result row flows back into the form fields. A row dialog opened by the
 * control is answered from a timer, and a change reruns the lookup only when the parameter values
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using Belveza.Forms;
using Belveza.Ftp4Elo.ClientAPI;
using Belveza.Ftp4Elo.ClientAPI.UI;
using Belveza.Ftp4Elo.Configuration;
using CYMEVEL.Data.Common;
using Xunit;

namespace KeywordingControl.Tests
{
    /// <summary>
    /// The data service against the PostgreSQL server on loopback (role, password and database "ddi").
    /// </summary>
    public class DataServiceTests : KeywordingTestBase, IDisposable
    {
        /// <summary>
        /// A random suffix of eight hex digits keeps the table apart from other runs against the
        /// same database.
        /// </summary>
        readonly string m_table = "ukc_customer_" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly ServerConfig m_config = new ServerConfig();

        /// <summary>
        /// xUnit builds a new instance per test, so every test starts with these three rows: two
        /// share number 1001, and the third has a null date.
        /// </summary>
        public DataServiceTests()
        {
            Sql($"create table {m_table} (number int, name text, city text, date date, amount numeric(10,2))",
                $"insert into {m_table} values (1001, 'Alpha GmbH', 'Berlin', '2020-05-01', 12.5), (1001, 'Beta AG', 'München', '2021-06-02', 99.95), (1002, 'Gamma', 'Köln', null, 1)");
            m_config.DataSources.Add(new Belveza.Ftp4Elo.Configuration.DataSource { Name = "erp", JdbcUrl = "jdbc:postgresql://127.0.0.1:5432/ddi", UserName = "ddi", Password = "ddi" });
            // The rule finds its connection by this data source name, so it must match the name
            // added to the config.
            m_rule.DataServiceSettings.DataSourceName = "erp";
        }

        /// <summary>
        /// Runs after every test and drops the table the constructor created.
        /// </summary>
        public void Dispose()
        {
            Sql($"drop table {m_table}");
        }

        static void Sql(params string[] statements)
        {
            // All statements run in the given order on one connection, each as a separate command.
            using (DbConnection con = new JdbcConnectionString("jdbc:postgresql://127.0.0.1:5432/ddi?user=ddi&password=ddi").ToDataSource().CreateConnection())
            {
                con.Open();
                foreach (string statement in statements)
                {
                    DbCommand cmd = con.CreateCommand();
                    cmd.CommandText = statement;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void LookupFillsTheFieldsFromTheChosenRow()
        {
            DataServiceSettings settings = m_rule.DataServiceSettings;
            settings.UseDataServiceKeywording = true;
            // The doubled braces in the interpolated string leave a literal {Invoice.Number}
            // placeholder in the SQL.
            settings.ParameterSets.Add(new DataServiceParameterSet { Name = "ByNumber", TableName = "Customers",
                Statement = $"select name, city, date, amount from {m_table} where number = {{Invoice.Number}} order by name" });
            settings.ViewDefinitions.Add(new ViewDefinition { TableName = "Customers", Caption = "Customers" });
            int pick = -1;
            List<Form> dialogs = new List<Form>();
            // A forms timer ticks on the UI thread, which is how the asserts right after each
            // field assignment see the row dialog already shown and answered.
            Timer timer = new Timer { Interval = 50 };
            // Answers the row dialog: picks row "pick" with OK, or cancels when it is -1.
            timer.Tick += (s, e) =>
            {
                // Remembering each handled dialog stops it from being answered twice while it
                // closes, and lets the test count how many lookups opened a dialog.
                ModalDialog d = Application.OpenForms.OfType<ModalDialog>().FirstOrDefault(f => f.MainControl is ViewDefinitionControl && !dialogs.Contains(f));
                if (d == null)
                    return;
                dialogs.Add(d);
                DataGridView grid = (DataGridView)d.MainControl.Controls[0];
                if (pick < 0)
                    ((Button)d.CancelButton).PerformClick();
                else
                {
                    // Rows follow the statement's order by name, so for number 1001 index 1 picks
                    // the second name alphabetically.
                    grid.CurrentCell = grid.Rows[pick].Cells[0];
                    ((Button)d.AcceptButton).PerformClick();
                }
            };
            using (ModalDialog host = new ModalDialog())
            {
                UniversalKeywordingControl c = NewControl();
                host.MainControl = c;
                host.Show();
                timer.Start();

                // Cancelled: nothing is filled, and the same values query again on the next change.
                Field(c, "Number").EditValue = "1001";
                Assert.Single(dialogs);
                Assert.Null(Field(c, "Name").EditValue);

                pick = 1;
                // The statement uses only the number, still 1001, yet this change queries again
                // because the earlier dialog was cancelled. The chosen row then overwrites City
                // and fills the rest, with the date as DateTime and the amount as decimal.
                Field(c, "City").EditValue = "Berlin";
                Assert.Equal(2, dialogs.Count);
                Assert.Equal("Customers", dialogs[1].Text);
                Assert.Equal(new object[] { "Beta AG", "München", new DateTime(2021, 6, 2), 99.95m },
                    new[] { "Name", "City", "Date", "Amount" }.Select(n => Field(c, n).EditValue));

                // The same parameter values do not query again; other values do.
                Field(c, "DocType").EditValue = "Invoice";
                Assert.Equal(2, dialogs.Count);
                pick = 0;
                // Even a single matching row is shown in the dialog, and its null date clears the
                // Date field.
                Field(c, "Number").EditValue = "1002";
                Assert.Equal(3, dialogs.Count);
                Assert.Equal("Gamma", Field(c, "Name").EditValue);
                Assert.Null(Field(c, "Date").EditValue);
                timer.Dispose();
            }
        }

        [Fact]
        public void FirstCompleteParameterSetIsQueriedWithItsValuesAsParameters()
        {
            List<DataServiceParameterSet> sets = m_rule.DataServiceSettings.ParameterSets;
            sets.Add(new DataServiceParameterSet { Name = "ByNumberCity", Statement = $"select * from {m_table} where number = {{Invoice.Number}} and city = {{Invoice.City}}" });
            sets.Add(new DataServiceParameterSet { Name = "ByName", Statement = $"select {{Invoice.Name}} as name, count(*) as n from {m_table} where name = {{Invoice.Name}}" });
            DataServiceClient client = new DataServiceClient(m_rule, null, m_config);

            // The first set lacks City, and the second lacks Name because an empty string counts
            // as missing. With no set complete, the preview returns the first set with its missing
            // placeholders.
            DataServiceClient.CompiledParameterSet set = client.PreviewParameterSet(new Dictionary<string, string> { ["{Invoice.Number}"] = "1001", ["{Invoice.Name}"] = "" });
            Assert.Equal("ByNumberCity", set.Name);
            Assert.Equal(new[] { "{Invoice.City}" }, set.MissingParameters.Cast<string>());

            Dictionary<string, string> values = new Dictionary<string, string> { ["{Invoice.Number}"] = "1001", ["{Invoice.Name}"] = "O'Brien; drop table x" };
            // Name now has a value, so the second set is complete and chosen. Equal values in a
            // separate dictionary compare as 0, and a changed value compares as non-zero.
            set = client.PreviewParameterSet(values);
            Assert.Equal("ByName", set.Name);
            Assert.Empty(set.MissingParameters);
            Assert.Equal(0, set.CompareTo(client.PreviewParameterSet(new Dictionary<string, string>(values))));
            values["{Invoice.Name}"] = "Gamma";
            Assert.NotEqual(0, set.CompareTo(client.PreviewParameterSet(values)));

            // The result table is named after the set. PostgreSQL returns count(*) as a bigint,
            // hence the long 1.
            DataTable t = client.QueryDataService(values, "ByName").DataSet.Tables["ByName"];
            Assert.Equal("Gamma", t.Rows[0]["name"]);
            Assert.Equal(1L, t.Rows[0]["n"]);
        }
    }
}
