/*
 * Holds county settings for a form, with display labels and range limits that DataAnnotations
 * validation reads.
 */
using System.ComponentModel.DataAnnotations;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;

namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class EditSelectedCountiesRequest
{
    [Display(Name = "Allow Liability Coverage")]
    public bool AllowLiability { get; set; }

    [Display(Name = "Allow Physical Damage Coverage")]
    public bool AllowPhysicalDamage { get; set; }

    /// <summary>
    /// Range(0, int.MaxValue) rejects only negative values, so 0 is valid and is the default for
    /// both mileage values.
    /// </summary>
    [Display(Name = "Minimum Mileage, Liability Only")]
    [Range(0, int.MaxValue, ErrorMessage = "Minimum mileage must be 0 or greater")]
    public int MinimumMileageLiability { get; set; } = 0;

    [Display(Name = "Minimum Mileage, Full Coverage")]
    [Range(0, int.MaxValue, ErrorMessage = "Minimum mileage must be 0 or greater")]
    public int MinimumMileageFullCoverage { get; set; } = 0;

    [Display(Name = "Maximum Excess Vehicles")]
    [Range(0, int.MaxValue, ErrorMessage = "Excess vehicles must be 0 or greater")]
    public int ExcessVehicles { get; set; } = 1;
}
