/*
 * Holds optional settings for a bulk edit, and each nullable value stays null unless a caller sets
 * it.
 */
using CysaRio.AgencyPortal.Logic.Enums;

namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class BulkEditModel
{
    public AllowanceType? AllowLiability { get; set; }
    public AllowanceType? AllowPhysicalDamage { get; set; }
    public int? MinimumMileageForeignLicense { get; set; }
    public int? MinimumMileageLiability { get; set; }
    public int? MinimumMileageFullCoverage { get; set; }
    public int? MaxVehicles { get; set; }
    public int? MaxDrivers { get; set; }
    public int? ExcessVehicles { get; set; }
    public bool DefaultZipCodes { get; set; }
    /// <summary>
    /// Readonly applies only to the reference, so ids can still be added to this initially empty
    /// list but the list itself cannot be swapped.
    /// </summary>
    public readonly List<int> CountyIds = [];
}
