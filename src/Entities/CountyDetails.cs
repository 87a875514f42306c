using CysaRio.AgencyPortal.Logic.Enums;
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// County-level eligibility settings of a program.
/// </summary>
public class CountyDetails
{
	/// <summary>
	/// Referenced by ZipCodeDetails.CountyId, which holds the zip-level overrides.
	/// </summary>
	public int CountyId { get; set; }
	/// <summary>The program that owns this county detail record.</summary>
	public int ProgramId { get; set; }
	public string? CountyName { get; set; }
	/// <summary>Allowance type for liability.</summary>
	public AllowanceType AllowLiability { get; set; }
	/// <summary>Allowance type for physical damage.</summary>
	public AllowanceType AllowPhysicalDamage { get; set; }
	/// <summary>Minimum annual driving mileage required for liability coverage in the county.</summary>
	public int MinimumMileageLiability { get; set; }
	/// <summary>Minimum annual driving mileage required for full coverage in the county.</summary>
	public int MinimumMileageFullCoverage { get; set; }
	/// <summary>Minimum annual driving mileage required for foreign license holders in the county.</summary>
	public int MinimumMileageForeignLicense { get; set; }
	/// <summary>Excess vehicle threshold in the county.</summary>
	public int ExcessVehicles { get; set; }
	/// <summary>Maximum number of drivers allowed on a quote in the county.</summary>
	public int MaxDrivers { get; set; }
	/// <summary>Maximum number of vehicles allowed on a quote in the county.</summary>
	public int MaxVehicles { get; set; }
	public DateTimeOffset DateAdded { get; set; }
	public DateTimeOffset LastModified { get; set; }
	/// <summary>
	/// The default! suppression has no effect on a bool, so the value starts as false.
	/// </summary>
	public bool IsDeleted { get; set; } = default!;
}
