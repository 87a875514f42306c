/*
 * Catalog item naming a validator under a trigger; ValidatorId reads and writes the inherited
 * CatalogId.
 */
using CysaRio.Helpers.PortalLogic.Catalogs;

namespace CysaRio.AgencyPortal.Logic.Entities;
public class ValidatorDefinition : CatalogItem
{
	public int ValidatorId
	{
		get => CatalogId;
		set => CatalogId = value;
	}
	public string? Name { get; set; }
	public int TriggerId { get; set; }
}
