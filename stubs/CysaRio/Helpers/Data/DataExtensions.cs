// Stand-in for the maker's CysaRio.Helpers library: null-safe checks on tables and rows.
using System.Data;

namespace CysaRio.Helpers.Data
{
    public static class DataExtensions
    {
        /// <summary>
        /// True for a null table or one without rows.
        /// </summary>
        public static bool IsNullOrEmpty(this DataTable table)
        {
            return table == null || table.Rows.Count == 0;
        }

        /// <summary>
        /// True when the row's table lacks the column or the value is DBNull.
        /// </summary>
        public static bool IsNullOrMissing(this DataRow row, string columnName)
        {
            return !row.Table.Columns.Contains(columnName) || row.IsNull(columnName);
        }
    }
}
