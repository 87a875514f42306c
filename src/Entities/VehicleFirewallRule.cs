/*
 * Besides the year range, manufacturer, model and body type, a rule carries a priority, a rule
 * type id, enabled and deleted flags, an all-vehicles switch and liability and physical-damage
 * allowance flags. It holds both a ModelName and a ModelExpression string.
 */
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Vehicle year/make/model rule enforced per program.
/// </summary>
public class VehicleFirewallRule
{
	public int FirewallRuleId { get; set; }
	public string? RuleName { get; set; }
	public int ProgramId { get; set; }
	public bool IsEnabled { get; set; }
	public bool IsDeleted { get; set; }
	public int Priority { get; set; }
	public int RuleTypeId { get; set; }
	public int StartYear { get; set; }
	public int EndYear { get; set; }
	public bool AllVehicles { get; set; }
	public bool AllowLiability { get; set; }
	public bool AllowPhysicalDamage { get; set; }
	public string? Manufacturer { get; set; }
	public string? ModelName { get; set; }
	public string? ModelExpression { get; set; }
	public string? BodyType { get; set; }
	public DateTimeOffset DateAdded{ get; set; }
	public DateTimeOffset LastModified{ get; set; }
}
