// Stand-in for the maker's CysaRio.Helpers library: list checks.
namespace CysaRio.Helpers.Extensions.ListExtensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// True for a null or empty list.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this List<T> list)
        {
            return list == null || list.Count == 0;
        }
    }
}
