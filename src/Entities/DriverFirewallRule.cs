/*
 * Per-program driver rule with a priority, enabled and deleted flags, an all-drivers switch and a
 * license status id. It has paired start and end bounds for age, experience and points. It also
 * has flags allowing liability and physical damage, and an optional county.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace CysaRio.AgencyPortal.Logic.Entities;

public class DriverFirewallRule
{
	public int FirewallRuleId {get; set; }
	public string? RuleName{ get; set; }
	public int Priority{ get; set; }
	public bool IsEnabled{ get; set; }
	public bool AllDrivers{ get; set; }
	public int LicenseStatusId { get; set; }
	public int AgeStart{ get; set; }
	public int AgeEnd{ get; set; }
	public int ExpirenceStart{ get; set; }
	public int ExperienceEnd{ get; set; }
	public int PointsStart{ get; set; }
	public int PointsEnd{ get; set; }
	public bool AllowLiability{ get; set; }
	public bool AllowPhysicalDamage{ get; set; }
	public string? County{ get; set; }
	public DateTimeOffset DateAdded{ get; set; }
	public DateTimeOffset LastModified{ get; set; }
	public bool IsDeleted { get; set; }
	public int ProgramId { get; set; }
}
