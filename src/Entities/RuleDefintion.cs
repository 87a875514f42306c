using CysaRio.Helpers.PortalLogic.Catalogs;
using System.Diagnostics;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Catalog-level definition of a pre-rate rule.
/// </summary>
[DebuggerDisplay("{RuleName}; {Description}")]
public class RuleDefintion : CatalogItem
{
	/// <summary>
	/// Alias over CatalogId.
	/// </summary>
	public int RuleId
	{
		get => CatalogId;
		set => CatalogId = value;
	}
	public string? RuleName { get; set; }
}
