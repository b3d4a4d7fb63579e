using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Belveza.Forms
{
	public static class ListExtensions
	{
		/// <summary>
		/// A table with one column per public readable property of <typeparamref name="T"/> and one row per item.
		/// </summary>
		public static DataTable ConvertToDataTable<T>(this IEnumerable<T> items)
		{
			PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
			DataTable table = new DataTable(typeof(T).Name);
			foreach (PropertyInfo p in properties)
				table.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
			foreach (T item in items)
				table.Rows.Add(properties.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
			return table;
		}
	}
}
