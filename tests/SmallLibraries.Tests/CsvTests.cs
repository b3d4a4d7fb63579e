/*
 * Tests CsvDataTableReader and CsvDataSet on CSV text built in memory or in temporary files. The
 * cases are type detection with conversion errors, reading into a given DataTable, an added row id
 * key, and a master-detail join. Reader gives each test a German-culture, semicolon-separated
 * reader, because the samples use comma decimals and day.month.year dates.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CYMEVEL.Data.Csv;
using Xunit;

namespace SmallLibraries.Tests
{
    public class CsvTests
    {
        private static MemoryStream Csv(string text) => new MemoryStream(Encoding.UTF8.GetBytes(text));

        private static CsvDataTableReader Reader() => new CsvDataTableReader { CultureInfo = new CultureInfo("de-DE"), Delimiter = ";" };

        [Fact]
        public void ReadDetectsColumnTypesAndRecordsConversionErrors()
        {
            var reader = Reader();
            // The file name argument becomes TableName without its extension. In the second data
            // row "x" is not a date, so that cell is DBNull and one conversion error is kept.
            CsvDataTable table = reader.Read(Csv("Name;Date;Amount\nAnna;16.01.2024 08:15;12,50\nBernd;x;3\n"), null, "people.csv");

            Assert.Equal("people", table.TableName);
            Assert.Equal(typeof(DateTime), table.Columns["Date"].DataType);
            Assert.Equal(new DateTime(2024, 1, 16, 8, 15, 0), table.Rows[0]["Date"]);
            Assert.Equal(typeof(decimal), table.Columns["Amount"].DataType);
            Assert.Equal(12.5m, table.Rows[0]["Amount"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Date"]);
            var error = Assert.Single(reader.ConversionErrors);
            // Indexes count from zero over data rows and columns: row 1 is the Bernd line, column
            // 1 is Date.
            Assert.Equal(1, error.RowIndex);
            Assert.Equal(1, error.ColIndex);

            Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
            reader = Reader();
            // Without this encoding, the single Latin-1 byte for ü would not decode to ü.
            reader.Encoding = latin1;
            Assert.Equal("M\u00fcller", reader.Read(new MemoryStream(latin1.GetBytes("Name\nM\u00fcller\n"))).Rows[0]["Name"]);
        }

        [Fact]
        public void ReadIntoPlainDataTableFillsTheReturnedTable()
        {
            var plain = new DataTable();
            plain.Columns.Add("Name", typeof(string));
            plain.Columns.Add("Count", typeof(int));

            // The passed table supplies the column types, so Count comes back as int 3, in a
            // CsvDataTable of CsvDataRow rows.
            CsvDataTable table = Reader().Read(Csv("Name;Count\nAnna;2\nBernd;3\n"), plain);

            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(3, table.Rows[1]["Count"]);
            Assert.IsType<CsvDataRow>(table.Rows[0]);
        }

        [Fact]
        public void RowIdColumnIsAddedAsKey()
        {
            var reader = Reader();
            reader.RowIdColumnName = "RowId";
            CsvDataTable table = reader.Read(Csv("Name;Count\nAnna;2\nBernd;3\n"));

            Assert.Equal("RowId", table.PrimaryKey.Single().ColumnName);
            // Row ids start at 0, so the second row, Bernd, has 1.
            Assert.Equal(1, table.Rows[1]["RowId"]);
            Assert.Equal("Bernd", table.Rows[1]["Name"]);
        }

        [Fact]
        public void DataSetJoinsMasterAndDetailFiles()
        {
            var prev = CultureInfo.CurrentCulture;
            // CsvDataSet takes no culture argument, so the test sets the current culture and
            // restores it in finally.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(dir);
                string master = Path.Combine(dir, "Orders.csv");
                string detail = Path.Combine(dir, "OrderItems.csv");
                File.WriteAllText(master, "OrderNo;Customer\nA1;O'Brien\nA2;Meier\n");
                File.WriteAllText(detail, "OrderNo;Item\nA1;Pen\nA2;Ink\nA1;Pad\n");

                // Both files are linked on OrderNo. A1's items are expected in file order, Pen
                // then Pad, under the name OrderItem.
                var ds = new CsvDataSet(new[] { master, detail }, "OrderNo");
                CsvDataRow first = ds.First();

                Assert.Equal(new[] { "Pen", "Pad" }, first.QueryChildRows("OrderItem").Select(r => (string)r["Item"]));
                // ToDictionary keys each column name wrapped in braces.
                var values = ds.Last().ToDictionary();
                Assert.Equal("Meier", values["{Customer}"]);
                Assert.Equal("A2", values["{OrderNo}"]);
                Directory.Delete(dir, true);
            }
            finally
            {
                CultureInfo.CurrentCulture = prev;
            }
        }
    }
}
