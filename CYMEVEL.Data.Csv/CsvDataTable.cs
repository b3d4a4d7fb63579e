/*
 * Makes the table build CsvDataRow instances for every new row.
 */
using System.Data;

namespace CYMEVEL.Data.Csv
{
    public class CsvDataTable : DataTable
    {
        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            return new CsvDataRow(builder);
        }
    }
}
