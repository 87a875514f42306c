// Stand-in for the maker's CysaRio.Helpers library: one page of a paged list.
namespace CysaRio.Helpers.Data
{
    public class PageSet<T>
    {
        public int Page { get; set; }

        public int PageSize { get; set; }

        public int PageCount { get; set; }

        public int RecordCount { get; set; }

        public List<T> List { get; set; } = new List<T>();
    }
}
