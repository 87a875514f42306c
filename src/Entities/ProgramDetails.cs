namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Represents a coverage program selectable by agency users during quoting.
/// </summary>
public class ProgramDetails
{
	/// <summary>
	/// Program-wide eligibility defaults; county and zip records carry the same fields with
	/// AllowanceType values in place of bools.
	/// </summary>
	public int ProgramId { get; set; }
	public string? ProgramName { get; set; }
	/// <summary>Whether this program is available for selection.</summary>
	public bool IsEnabled { get; set; } = true;
	/// <summary>Whether liability coverage is permitted under this program.</summary>
	public bool AllowLiability { get; set; } = true;
	/// <summary>Whether physical damage coverage is permitted under this program.</summary>
	public bool AllowPhysicalDamage { get; set; } = true;
	/// <summary>Minimum annual driving mileage required for liability coverage eligibility.</summary>
	public int MinimumMileageLiability { get; set; }
	/// <summary>Minimum annual driving mileage required for full coverage eligibility.</summary>
	public int MinimumMileageFullCoverage { get; set; }
	/// <summary>Mileage calculation type.</summary>
	public int MileageType { get; set; }
	/// <summary>Minimum annual driving mileage required for foreign license holders.</summary>
	public int MinimumMileageForeignLicense { get; set; }
	/// <summary>Maximum number of drivers allowed on a single quote.</summary>
	public int MaxDrivers { get; set; }
	/// <summary>Maximum number of vehicles allowed on a single quote.</summary>
	public int MaxVehicles { get; set; }
	/// <summary>Excess vehicle threshold.</summary>
	public int ExcessVehicles { get; set; } = 1;
}
