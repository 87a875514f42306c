/*
 * Zip code record under a county, keyed by CountyId. It carries the same allowance types, minimum
 * mileages, and driver, vehicle and excess-vehicle limits as the county record, plus a zip code
 * type, city, timestamps and a deleted flag.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Zip-code-level eligibility settings within a <see cref="CountyDetails"/> record.
/// </summary>
public class ZipCodeDetails
{
	public int ZipCodeId { get; set; }
	public int CountyId { get; set; }
	public string? ZipCode { get; set; }
	public string? ZipCodeType { get; set; }
	public string? City { get; set; }
	public AllowanceType AllowLiability { get; set; }
	public AllowanceType AllowPhysicalDamage { get; set; }
	public int MinimumMileageLiability { get; set; }
	public int MinimumMileageFullCoverage { get; set; }
	public int MinimumMileageForeignLicense { get; set; }
	public DateTimeOffset DateAdded { get; set; }
	public DateTimeOffset LastModified { get; set; }
	/// <summary>
	/// default! on a bool is simply false; the ! has no effect on a value type.
	/// </summary>
	public bool IsDeleted { get; set; } = default!;
	public int ExcessVehicles { get; set; }
	public int MaxDrivers { get; set; }
	public int MaxVehicles { get; set; }
}
