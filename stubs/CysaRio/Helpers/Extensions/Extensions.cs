// Stand-in for the maker's CysaRio.Helpers library: the general extension methods the portal calls.
using System.Text.RegularExpressions;

namespace CysaRio.Helpers.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Adds the item to the list and returns the item.
        /// </summary>
        public static T FluentAdd<T>(this List<T> list, T item)
        {
            list.Add(item);
            return item;
        }

        /// <summary>
        /// True for a null sequence or one without elements.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// At most the first maxLength characters; null stays null.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            return value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);
        }

        /// <summary>
        /// Regex.Replace; a null input gives an empty string.
        /// </summary>
        public static string RegexReplace(this string input, string pattern, string replacement)
        {
            return input == null ? string.Empty : Regex.Replace(input, pattern, replacement);
        }

        /// <summary>
        /// True when the value equals any of the values.
        /// </summary>
        public static bool In<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        /// <summary>
        /// True when low &lt;= value &lt;= high.
        /// </summary>
        public static bool Between(this int value, int low, int high)
        {
            return value >= low && value <= high;
        }

        /// <summary>
        /// Regex match; a null input never matches.
        /// </summary>
        public static bool Test(this string input, string pattern, bool ignoreCase)
        {
            return input != null && Regex.IsMatch(input, pattern, ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);
        }
    }
}
