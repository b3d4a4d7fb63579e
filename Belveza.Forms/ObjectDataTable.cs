using System.Collections;
using System.Data;
using System.Linq;

namespace Belveza.Forms
{
	/// <summary>
	/// One row per object: a check mark, a caption (the object's text) and the object itself.
	/// </summary>
	public class ObjectDataTable : DataTable
	{
		internal const string CheckColumn = "Check";
		internal const string CaptionColumn = "Caption";
		internal const string ObjectColumn = "Object";

		public ObjectDataTable(IEnumerable objects)
		{
			Columns.Add(CheckColumn, typeof(bool));
			Columns.Add(CaptionColumn, typeof(string));
			Columns.Add(ObjectColumn, typeof(object));
			foreach (object obj in objects)
				Rows.Add(false, obj?.ToString(), obj);
		}

		public void CheckAll()
		{
			foreach (DataRow row in Rows)
				row[CheckColumn] = true;
		}

		/// <summary>
		/// Sets caption and check of the row holding that object.
		/// </summary>
		public void PutCaptionCheck(object obj, string caption, bool check)
		{
			foreach (DataRow row in Rows.Cast<DataRow>().Where(r => Equals(r[ObjectColumn], obj)))
			{
				row[CaptionColumn] = caption;
				row[CheckColumn] = check;
			}
		}

		/// <summary>
		/// The objects of the checked rows, in row order.
		/// </summary>
		public object[] GetCheckedObjects()
		{
			return Rows.Cast<DataRow>().Where(r => (bool)r[CheckColumn]).Select(r => r[ObjectColumn]).ToArray();
		}
	}
}
