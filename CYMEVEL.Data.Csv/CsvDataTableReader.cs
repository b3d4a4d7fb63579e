/*
 * Reads CSV text with CsvHelper into a CsvDataTable, converting each cell to its column's type and
 * storing failures as DBNull. Column types can be inferred from the first data row, and a leading
 * row-number column can be added. The Read overloads funnel from a file name to a FileInfo, then
 * to a read-only FileStream, then to a StreamReader with the configured encoding. The last
 * overload does the work. Settings must be in place before Read is called. Conversion errors
 * accumulate across calls on one instance, while the elapsed time reflects only the latest
 * completed call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CYMEVEL.Data.Csv
{
    public class CsvDataTableReader : IDisposable
    {
        /// <summary>
        /// Set only when a Read call finishes without throwing.
        /// </summary>
        private long m_elapsedMilliseconds = 0;
        private bool m_allowBadData = false;
        /// <summary>
        /// When a new table is built, this must be true and the culture must not be invariant,
        /// otherwise Read throws on the first data record.
        /// </summary>
        private bool m_autoDetectColumns = true;
        /// <summary>
        /// Drives decimal and date parsing in tryGetValue and is also handed to the CsvHelper
        /// configuration.
        /// </summary>
        private CultureInfo m_cultureInfo = CultureInfo.CurrentCulture;
        /// <summary>
        /// Null or empty lets CsvHelper detect the delimiter itself.
        /// </summary>
        private string m_delimiter = null;
        private Encoding m_encoding = Encoding.Default;
        private bool m_noHeader = false;
        private List<CsvConversionError> m_conversionErrors = new List<CsvConversionError>();
        /// <summary>
        /// When set, a zero-based row number is stored in an int column inserted first, which also
        /// becomes the primary key.
        /// </summary>
        private string m_rowIdColumnName = null;

        public CsvDataTableReader()
        {

        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Empty or null input always fails with data null; spaces are stripped before parsing
        /// other than string and date, so "1 000" parses as 1000 and a date keeps its time.
        /// </summary>
        private bool tryGetValue(string str, Type type, out object data)
        {
            bool bOK = false;
            data = null;

            if (!string.IsNullOrEmpty(str))
            {
                if (type.Equals(typeof(string)))
                {
                    bOK = true;
                    data = str;
                }
                else
                {
                    if (!type.Equals(typeof(DateTime)))
                        str = str.Replace(" ", string.Empty);

                    if (type.Equals(typeof(decimal)))
                    {
                        decimal val;
                        // NumberStyles.Any also accepts currency symbols, thousands separators,
                        // exponents and parenthesised negatives.
                        bOK = decimal.TryParse(str, NumberStyles.Any, m_cultureInfo, out val);
                        if (bOK)
                            data = val;
                    }
                    else if (type.Equals(typeof(DateTime)))
                    {
                        DateTime val;
                        bOK = DateTime.TryParse(str, m_cultureInfo, DateTimeStyles.None, out val);
                        if (bOK)
                            data = val;
                    }
                    else
                    {
                        try
                        {
                            // Other types, such as int or bool, go through Convert.ChangeType with
                            // the thread's current culture rather than m_cultureInfo. Any
                            // exception counts as a failed conversion.
                            data = Convert.ChangeType(str, type);
                            bOK = true;
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }

            return bOK;
        }

        public bool AllowBadData { get { return m_allowBadData; } set { m_allowBadData = value; } }
        public bool AutoDetectColumns { get { return m_autoDetectColumns; } set { m_autoDetectColumns = value; } }
        public List<CsvConversionError> ConversionErrors { get { return m_conversionErrors; } }
        public CultureInfo CultureInfo { get { return m_cultureInfo; } set { m_cultureInfo = value; } }
        public long ElapsedMilliseconds { get { return m_elapsedMilliseconds; } }
        public string Delimiter { get { return m_delimiter; } set { m_delimiter = value; } }
        public Encoding Encoding { get { return m_encoding; } set { m_encoding = value; } }
        public bool NoHeader { get { return m_noHeader; } set { m_noHeader = value; } }
        public string RowIdColumnName { get { return m_rowIdColumnName; } set { m_rowIdColumnName = value; } }

        public CsvDataTable Read(
            string fileName,
            DataTable table = null)
        {
            return Read(new FileInfo(fileName), table);
        }

        public CsvDataTable Read(
            FileInfo fi,
            DataTable table = null)
        {
            // FileShare.Read lets other readers open the file at the same time. fi.Name keeps its
            // extension here, and it is stripped later when naming the table.
            using (FileStream fs = File.Open(fi.FullName,
                         FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return Read(fs, table, fi.Name);
            }
        }

        public CsvDataTable Read(
            Stream stm,
            DataTable table = null,
            string fileName = null)
        {
            // Disposing the StreamReader also closes the stream passed in.
            using (StreamReader reader = new StreamReader(stm, m_encoding))
            {
                return Read(reader, table, fileName);
            }
        }

        /// <summary>
        /// A null table gets a fresh table whose columns are built from the data. A CsvDataTable is
        /// filled as is, with rows appended and no columns added. Any other table only lends its
        /// column definitions to a new CsvDataTable, and is itself neither filled nor copied row by
        /// row.
        /// </summary>
        public CsvDataTable Read(
            StreamReader reader,
            DataTable table = null,
            string fileName = null)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            CsvDataTable result = null;

            bool bAddColumns = false;
            bool bAddRowId = !string.IsNullOrEmpty(m_rowIdColumnName);
            // The offset shifts CSV field k into table column k + 1 when a row-id column occupies
            // column 0.
            int rowIdOffset = string.IsNullOrEmpty(m_rowIdColumnName) ? 0 : 1;

            if (table == null)
            {
                result = new CsvDataTable();
                table = result;
                bAddColumns = true;
                if (!string.IsNullOrEmpty(fileName))
                    result.TableName = Path.GetFileNameWithoutExtension(fileName);
            }
            else
            {
                if (table is CsvDataTable)
                    result = (CsvDataTable)table;
                else
                {
                    result = new CsvDataTable();
                    foreach (DataColumn column in table.Columns)
                    {
                        DataColumn col = new DataColumn();
                        col.ColumnName = column.ColumnName;
                        col.ColumnMapping = column.ColumnMapping;
                        col.Expression = column.Expression;
                        col.AutoIncrement = column.AutoIncrement;
                        col.AutoIncrementSeed = column.AutoIncrementSeed;
                        col.Unique = column.Unique;
                        col.DefaultValue = column.DefaultValue;
                        col.DataType = column.DataType;
                        col.MaxLength = column.MaxLength;
                        col.ReadOnly = column.ReadOnly;
                        result.Columns.Add(col);
                    }
                    table = result;
                }
            }

            var config = new CsvHelper.Configuration.CsvConfiguration(m_cultureInfo);
            if (string.IsNullOrEmpty(m_delimiter))
                config.DetectDelimiter = true;
            else
                config.Delimiter = m_delimiter;

            // With BadDataFound set to null, CsvHelper no longer raises on malformed fields such
            // as stray quotes.
            if (AllowBadData)
                config.BadDataFound = null;

            using (CsvHelper.CsvReader csvReader = new CsvHelper.CsvReader(reader, config))
            {
                List<string> columnNames = new List<string>();
                List<Type> columnTypes = new List<Type>();

                if (!m_noHeader)
                {
                    // With a header, the first record is consumed as the column names, in file
                    // order.
                    csvReader.Read();
                    csvReader.ReadHeader();
                    columnNames.AddRange(csvReader.HeaderRecord);
                }

                object[] row = null;
                int rowIndex = 0;

                while (csvReader.Read())
                { 
                    // Records with no fields are skipped and do not advance rowIndex.
                    int cols = csvReader.Parser.Record?.Length ?? 0;
                    if (cols == 0)  // Empty line
                        continue;

                    // Short records are widened to the header width, so missing trailing fields
                    // read as null and end up DBNull with an error logged.
                    if (cols < columnNames.Count)
                        cols = columnNames.Count;

                    // Columns are built once, on the first non-empty data record, so type
                    // inference rests only on that record.
                    if (bAddColumns)
                    {
                        if (columnNames.Count == 0)
                        {
                            // Without a header, names run Column1 to ColumnN, taking N from the
                            // first record's field count.
                            for (int ii = 0; ii < csvReader.ColumnCount; ii++)
                            {
                                columnNames.Add("Column" + (ii + 1).ToString());
                                columnTypes.Add(typeof(string));
                            }
                        }

                        if (m_autoDetectColumns && !m_cultureInfo.Equals(CultureInfo.InvariantCulture))
                        {
                            // Each field is tried as a date first, then as a decimal, else the
                            // column stays string. An empty first-record field therefore makes a
                            // string column, and "1 000" makes a decimal column.
                            for (int ii = 0; ii < cols; ii++)
                            {
                                Type type = typeof(string);
                                object dummy;
                                string str = ii < csvReader.Parser.Record.Length ? csvReader.Parser.Record[ii] : null;
                                if (tryGetValue(str, typeof(DateTime), out dummy))
                                    type = typeof(DateTime);
                                else if (tryGetValue(str, typeof(decimal), out dummy))
                                    type = typeof(decimal);
                                // Without a header the string types added above are replaced.
                                if (ii < columnTypes.Count)
                                    columnTypes[ii] = type;
                                else
                                    columnTypes.Add(type);
                            }
                        }
                        else
                        {
                            throw new ArgumentException("Culture Info must be set and not be invariant when using auto detect column (AutoDetectColumns := " + m_autoDetectColumns + ", set to true if necessary)");
                        }
                        if (bAddRowId)
                        {
                            // When the header already has a column with that name (ignoring case),
                            // nothing is inserted and numbering is switched off. That column keeps
                            // its inferred type but still becomes the primary key.
                            if (!columnNames.Contains(m_rowIdColumnName, StringComparer.CurrentCultureIgnoreCase))
                            {
                                columnNames.Insert(0, m_rowIdColumnName);
                                columnTypes.Insert(0, typeof(int));
                            }
                            else
                            {
                                bAddRowId = false;
                                rowIdOffset = 0;
                            }
                        }

                        for (int ii = 0; ii < columnNames.Count; ii++)
                        {
                            table.Columns.Add(columnNames[ii], columnTypes[ii]);
                        }

                        // The key is the row-id column when a name is set, else a column named
                        // "ID" if one exists. Duplicate key values make Rows.Add throw.
                        if (!string.IsNullOrEmpty(m_rowIdColumnName))
                            table.PrimaryKey = new DataColumn[] { table.Columns[m_rowIdColumnName] };
                        else if ( table.Columns.Contains("ID"))
                            table.PrimaryKey = new DataColumn[] { table.Columns["ID"] };

                        bAddColumns = false;
                    }

                    if (row == null)
                    {
                        // The buffer is allocated once, sized to the final column count, and
                        // reused for every record.
                        row = new object[table.Columns.Count];
                    }

                    // For example, with row ids on, a table of 4 columns and a record of 5 fields
                    // gives 4 + 1 = 5. That is clamped to 4 and logged with only a row index,
                    // dropping the extra field. Without row ids, a table of 3 columns and a record
                    // of 5 fields gives 3, with no error logged.
                    int maxColIndex = (csvReader.ColumnCount > row.Length ? row.Length : cols) + rowIdOffset;
                    if (maxColIndex > table.Columns.Count)
                    {
                        maxColIndex = table.Columns.Count;
                        m_conversionErrors.Add(new CsvConversionError()
                        {
                            RowIndex = rowIndex,
                        });
                    }

                    // The row number counts non-empty data records in this call from zero, not
                    // file lines.
                    if (bAddRowId)
                        row[0] = rowIndex;

                    for (int ii = rowIdOffset; ii < maxColIndex; ii++)
                    {
                        object val = DBNull.Value;
                        // A position past the record's end reads as null, which fails conversion.
                        // The logged ColIndex is the table column index, which includes the row-id
                        // offset.
                        string str = ii - rowIdOffset < csvReader.Parser.Record.Length ? csvReader.Parser.Record[ii - rowIdOffset] : null;
                        if (!tryGetValue(str, table.Columns[ii].DataType, out val))
                        {
                            val = DBNull.Value;
                            CsvConversionError err = new CsvConversionError()
                            {
                                ColIndex = ii,
                                RowIndex = rowIndex,
                            };
                            m_conversionErrors.Add(err);
                        }
                        row[ii] = val;
                    }
                    table.Rows.Add(row);
                    rowIndex++;
                }
            }
            stopwatch.Stop();
            // Stored only when reading completes; an exception leaves the previous value in place.
            m_elapsedMilliseconds = stopwatch.ElapsedMilliseconds;
            return result;
        }
    }
}
