/*
 * Extends the standard data row with two helpers. One finds the rows of another table in the
 * owning CsvDataSet that share this row's join-column value. The other copies this row's non-null
 * values into a dictionary keyed by the column name wrapped in braces.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace CYMEVEL.Data.Csv
{
    public class CsvDataRow : DataRow
    {
        public CsvDataRow(DataRowBuilder builder) : base(builder) { }

        /// <summary>
        /// Returns null when the row has no table, the table has no data set, or the data set is
        /// not a CsvDataSet. The child table is looked up by exact name first. Failing that, the
        /// first table whose name starts with tableName, in collection order, is used.
        /// </summary>
        public DataRow[] QueryChildRows(string tableName)
        {
            DataRow[] result = null;

            if (Table?.DataSet != null)
            {
                DataSet ds = Table.DataSet;
                if (ds is CsvDataSet csv)
                {
                    if (string.IsNullOrEmpty(csv.JoinColumn))
                        throw new ArgumentException("Join-Column is empty");

                    var child = ds.Tables[tableName];
                    if (child == null)
                    {
                        foreach (DataTable table in ds.Tables)
                        {
                            if (table.TableName.StartsWith(tableName))
                            {
                                child = table;
                                break;
                            }
                        }
                    }

                    if (child == null)
                        throw new ArgumentNullException("Invalid data table name " + tableName);
                    var value = this[csv.JoinColumn];
                    if (Convert.IsDBNull(value))
                        value = "";

                    // A DBNull join value is matched as an empty string. Single quotes are doubled
                    // to fit the filter syntax, so the value x'y with join column Key gives the
                    // filter Key = 'x''y'.
                    result = child.Select(csv.JoinColumn + " = '" + value.ToString().Replace("'", "''") + "'");
                }
            }
            return result;
        }

        /// <summary>
        /// A column named Name is stored under "{Name}". Existing entries with the same key are
        /// overwritten. DBNull columns leave any existing entry in target untouched rather than
        /// removing it.
        /// </summary>
        public Dictionary<string, object> ToDictionary(
            Dictionary<string, object> target = null)
        {
            if (target == null)
                target = new Dictionary<string, object>();

            foreach (DataColumn col in Table.Columns)
            {
                string key = "{" + col.ColumnName + "}";
                var data = this[col.ColumnName];
                if (!Convert.IsDBNull(data))
                {
                    target[key] = data;
                }
            }

            return target;
        }
    }
}
