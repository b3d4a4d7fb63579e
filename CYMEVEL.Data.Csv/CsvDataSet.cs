/*
 * Loads each given CSV file into its own table through one shared reader, in the order given. It
 * also keeps the join column that CsvDataRow.QueryChildRows uses to relate rows across those
 * tables. Enumeration covers only the first table's rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace CYMEVEL.Data.Csv
{
    public class CsvDataSet : DataSet, IEnumerable<CsvDataRow>
    {
        private string m_joinColumn = null;

        public string JoinColumn { get { return m_joinColumn; } }

        /// <summary>
        /// The join column is stored only after every file has loaded, so an exception from any
        /// Read leaves construction unfinished.
        /// </summary>
        public CsvDataSet(string[] fileNames, 
            string joinColumn,
            bool allowBadData = false)
        {
            CsvDataTableReader reader = new CsvDataTableReader();
            reader.AllowBadData = allowBadData;

            foreach (var fileName in fileNames)
            {
                Tables.Add(reader.Read(fileName));
            }

            m_joinColumn = joinColumn;
        }

        /// <summary>
        /// Casts each row of the first table to CsvDataRow. With no file names there is no first
        /// table, and Tables[0] throws.
        /// </summary>
        public IEnumerator<CsvDataRow> GetEnumerator()
        {
            foreach (DataRow row in Tables[0].Rows)
            {
                yield return (CsvDataRow)row;
            }
        }

        /// <summary>
        /// The non-generic form enumerates the same first table's rows as plain DataRow objects.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Tables[0].Rows.GetEnumerator();
        }
    }
}
