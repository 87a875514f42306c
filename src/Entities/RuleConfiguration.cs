/*
 * Places a rule under a trigger within a program, with an enabled flag and an execution order. It
 * also holds the trigger's and rule's names and descriptions, and the rule code.
 */
using CysaRio.Helpers.PortalLogic.Catalogs;

namespace CysaRio.AgencyPortal.Logic.Entities;

public class RuleConfiguration : CatalogItem
{
	public int ProgramId { get; set; }
	public int TriggerId { get; set; }
	public int RuleId { get; set; }
	public bool IsEnabled { get; set; }
	public int ExecutionOrder { get; set; }
	public string? TriggerName { get; set; }
	public string? TriggerDescription { get; set; }
	public string? RuleName { get; set; }
	public string? RuleDescription { get; set; }
	public string? RuleCode { get; set; }
}
