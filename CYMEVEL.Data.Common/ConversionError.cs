namespace CYMEVEL.Data.Common
{
    /// <summary>
    /// A value of the source data that could not be converted: its row and, where known, its column.
    /// </summary>
    public class ConversionError
    {
        public ConversionError() { }

        public int RowIndex { get; set; }

        public int? ColIndex { get; set; }
    }
}
