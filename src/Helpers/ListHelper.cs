/*
 * Turns a list of simple values into a DataTable with one column named Value, the shape used for a
 * table-valued parameter.
 */
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Helpers
{

    public static class ListHelper
    {
        // Converts List<string> (or other primitive) into DataTable for TVP
        public static DataTable ToBasicDataTable<T>(this List<T> list)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));

            Type type = typeof(T);
            // For int? this gives int, since a DataColumn cannot take a Nullable type.
            Type underlyingType = Nullable.GetUnderlyingType(type) ?? type;

            DataTable dt = new DataTable();

            // Create one column named "Value"
            DataColumn column = new DataColumn("Value", underlyingType);
            // Reference types and Nullable<T> accept nulls. For example, List<int?> gives an int
            // column that takes DBNull, while List<int> gives one that rejects it.
            column.AllowDBNull = !underlyingType.IsValueType || Nullable.GetUnderlyingType(type) != null;
            dt.Columns.Add(column);

            // Fill rows
            foreach (T row in list)
            {
                DataRow r = dt.NewRow();
                // A null element is stored as DBNull.Value, the form a DataRow uses for a missing
                // value.
                r[0] = row == null ? DBNull.Value : (object)row;
                dt.Rows.Add(r);
            }

            return dt;
        }
    }
}
