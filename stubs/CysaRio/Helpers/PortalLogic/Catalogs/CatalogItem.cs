// Stand-in for the maker's CysaRio.Helpers library: the base of every catalog entry.
namespace CysaRio.Helpers.PortalLogic.Catalogs
{
    public class CatalogItem
    {
        public int CatalogId { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public bool IsDeleted { get; set; }

        public DateTimeOffset DateAdded { get; set; }

        public DateTimeOffset LastModified { get; set; }
    }
}
