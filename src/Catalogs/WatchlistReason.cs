/*
 * Catalog item whose ReasonCodeId reads and writes the inherited CatalogId.
 */
using CysaRio.Helpers.PortalLogic.Catalogs;

namespace CysaRio.AgencyPortal.Logic.Catalogs;

public class WatchlistReason : CatalogItem
{
	public int ReasonCodeId
	{
		get => CatalogId;
		set => CatalogId = value;
	}
}
