/*
 * Declares a CSV-specific conversion error type that adds nothing to its base.
 */
using CYMEVEL.Data.Common;

namespace CYMEVEL.Data.Csv
{
    public class CsvConversionError : ConversionError
    {
        public CsvConversionError() : base() { }
    }
}
