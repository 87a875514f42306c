using CysaRio.Helpers.PortalLogic.Catalogs;
using System.Diagnostics;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Catalog-level definition of a pre-rate trigger.
/// </summary>
[DebuggerDisplay("{TriggerName}; {Description}")]
public class TriggerDefinition : CatalogItem
{
	/// <summary>
	/// Alias over CatalogId; the TriggerId values in RuleConfiguration and ValidatorDefinition
	/// point here.
	/// </summary>
	public int TriggerId
	{
		get => CatalogId;
		set => CatalogId = value;
	}
	public string? TriggerName { get; set; }
}
