/*
 * Decides whether a quote fits a rating program's rules and returns the first rule it breaks, or
 * Clear. Evaluate starts from program-wide settings, lets county settings override them, then lets
 * ZIP-code settings override both, so the most local value set wins. It then runs coverage,
 * mileage, driver-count and vehicle-count checks in a fixed order. License statuses come from the
 * catalog service. The abstract factory lets subclasses choose how evaluators are built from the
 * three detail records.
 */
using CysaRio.AgencyPortal.Logic.Processors.Rating.Interfaces;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Rating {
  public class AbstractProgramEvaluator(ProgramDetails programDetails, CountyDetails countyDetails, ZipCodeDetails zipCodeDetails, CatalogService catalogService) : IProgramEvaluator {
    /// <inheritdoc/>
    public ProgramEvaluationResult Evaluate(Quote quote) {
      var allowLiability = false;
      var allowPhysicalDamage = false;
      var minimumMileageLiabilityOnly = 0;
      var minimumMileageFullCoverage = 0;
      var minimumMileageForeignDriver = 0;
      var maxAllowedDrivers = 0;
      var maxAllowedVehicles = 0;
      var maxAllowedExcessVehicles = 0;

      allowLiability = _programDetails.AllowLiability;
      allowPhysicalDamage = _programDetails.AllowPhysicalDamage;
      minimumMileageLiabilityOnly = _programDetails.MinimumMileageLiability;
      minimumMileageFullCoverage = _programDetails.MinimumMileageFullCoverage;
      minimumMileageForeignDriver = _programDetails.MinimumMileageForeignLicense;
      maxAllowedDrivers = _programDetails.MaxDrivers;
      maxAllowedVehicles = _programDetails.MaxVehicles;
      maxAllowedExcessVehicles = _programDetails.ExcessVehicles;

      // Each field is an override only when it holds something other than its "unset" marker. For
      // the allowance enums that marker is the default value, for mileage and counts it is 0, and
      // for excess vehicles it is -1, so an excess limit of 0 can still be set.
      if (_countyDetails != null) {
        // Any value other than the default and Yes turns the permission off.
        if (_countyDetails.AllowLiability != default) { allowLiability = _countyDetails.AllowLiability == Enums.AllowanceType.Yes; }
        if (_countyDetails.AllowPhysicalDamage != default) { allowPhysicalDamage = _countyDetails.AllowPhysicalDamage == Enums.AllowanceType.Yes; }
        if (_countyDetails.MinimumMileageLiability != 0) { minimumMileageLiabilityOnly = _countyDetails.MinimumMileageLiability; }
        if (_countyDetails.MinimumMileageFullCoverage != 0) { minimumMileageFullCoverage = _countyDetails.MinimumMileageFullCoverage; }
        if (_countyDetails.MinimumMileageForeignLicense != 0) { minimumMileageForeignDriver = _countyDetails.MinimumMileageForeignLicense; }
        if (_countyDetails.MaxDrivers != 0) { maxAllowedDrivers = _countyDetails.MaxDrivers; }
        if (_countyDetails.MaxVehicles != 0) { maxAllowedVehicles = _countyDetails.MaxVehicles; }
        if (_countyDetails.ExcessVehicles != -1) { maxAllowedExcessVehicles = _countyDetails.ExcessVehicles; }
      }
      if (_zipCodeDetails != null) {
        if (_zipCodeDetails.AllowLiability != default) { allowLiability = _zipCodeDetails.AllowLiability == Enums.AllowanceType.Yes; }
        if (_zipCodeDetails.AllowPhysicalDamage != default) { allowPhysicalDamage = _zipCodeDetails.AllowPhysicalDamage == Enums.AllowanceType.Yes; }
        if (_zipCodeDetails.MinimumMileageLiability != 0) { minimumMileageLiabilityOnly = _zipCodeDetails.MinimumMileageLiability; }
        if (_zipCodeDetails.MinimumMileageFullCoverage != 0) { minimumMileageFullCoverage = _zipCodeDetails.MinimumMileageFullCoverage; }
        if (_zipCodeDetails.MinimumMileageForeignLicense != 0) { minimumMileageForeignDriver = _zipCodeDetails.MinimumMileageForeignLicense; }
        if (_zipCodeDetails.MaxDrivers != 0) { maxAllowedDrivers = _zipCodeDetails.MaxDrivers; }
        if (_zipCodeDetails.MaxVehicles != 0) { maxAllowedVehicles = _zipCodeDetails.MaxVehicles; }
        if (_zipCodeDetails.ExcessVehicles != -1) { maxAllowedExcessVehicles = _zipCodeDetails.ExcessVehicles; }
      }

      // Only coverages that are not deleted, sit on vehicles that are not deleted, and have a
      // limit id above 0 count. Code 1001 drives the liability flag and 1006 the physical-damage
      // flag.
      var hasLiabilityCoverages = quote.Vehicles.Where(X => !X.IsDeleted).SelectMany(X => X.Coverages.Where(C => !C.IsDeleted)).Any(x => x.CoverageCodeId == 1001 && x.CoverageLimitId > 0);
      var hasPhysicalDamageCoverages = quote.Vehicles.Where(X => !X.IsDeleted).SelectMany(X => X.Coverages.Where(C => !C.IsDeleted)).Any(x => x.CoverageCodeId == 1006 && x.CoverageLimitId > 0);
      // A quote with only the 1006 coverage is neither liability-only nor full coverage, so
      // neither of those mileage minimums applies to it.
      var isLiabilityOnly = hasLiabilityCoverages == true && hasPhysicalDamageCoverages == false;
      var isFullCoverage = hasLiabilityCoverages == true && hasPhysicalDamageCoverages == true;
      var licenseStatuses = _catalogService.GetLicenseStatuses(quote.ProgramId, quote.ProgramVersionId);
      // If the catalog returns null or has no "foreign" code, the id stays 0 and the
      // foreign-driver mileage check is skipped.
      var foreignLicenseId = licenseStatuses?.FirstOrDefault(X => X.Code == "foreign")?.LicenseStatusId ?? 0;
      var hasForeignDrivers = false;

      if (foreignLicenseId != 0) {
        // A driver with no license info maps to 0 and so never counts as foreign here.
        hasForeignDrivers = quote.Drivers.Where(X => !X.IsDeleted && X.IsExcluded == false).Any(X => (X.LicenseInfo?.LicenseStatusId ?? 0) == foreignLicenseId);
      }

      // The checks return on the first failure, so this order decides which result is reported
      // when several rules are broken.
      if (hasLiabilityCoverages == true && !allowLiability) { return ProgramEvaluationResult.AllowLiability; }
      if (hasPhysicalDamageCoverages == true && !allowPhysicalDamage) { return ProgramEvaluationResult.AllowPhysicalDamage; }
      if (isLiabilityOnly == true && minimumMileageLiabilityOnly > 0) {
        // A single vehicle below the minimum fails the quote: with a minimum of 5000, vehicles at
        // 6000 and 4000 fail.
        if (quote.Vehicles.Where(X => !X.IsDeleted).Any(X => X.AnnualMileage < minimumMileageLiabilityOnly)) { return ProgramEvaluationResult.MinimumMilageLiabilityOnly; }
      }
      if (isFullCoverage == true && minimumMileageFullCoverage > 0) {
        if (quote.Vehicles.Where(X => !X.IsDeleted).Any(X => X.AnnualMileage < minimumMileageFullCoverage)) { return ProgramEvaluationResult.MinimumMilageFullCoverage; }
      }
      if (hasForeignDrivers == true && minimumMileageForeignDriver > 0) {
        if (quote.Vehicles.Where(X => !X.IsDeleted).Any(X => X.AnnualMileage < minimumMileageForeignDriver)) { return ProgramEvaluationResult.MinimumMilageForeignLicense; }
      }
      if (maxAllowedDrivers > 0) {
        // Excluded drivers do not count toward the limit.
        if (quote.Drivers.Where(X => !X.IsDeleted).Where(X => !X.IsExcluded).Count() > maxAllowedDrivers) { return ProgramEvaluationResult.MaximumDriverCount; }
      }
      if (maxAllowedVehicles > 0) {
        if (quote.Vehicles.Where(X => !X.IsDeleted).Count() > maxAllowedVehicles) { return ProgramEvaluationResult.MaximumVehicleCount; }
      }
      // The difference of vehicles minus drivers is compared with the limit. With 3 vehicles, 1
      // driver and a limit of 1, 3 - 1 = 2 exceeds it. A limit of 0 rejects any quote with more
      // vehicles than drivers.
      if (maxAllowedExcessVehicles > -1) {
        var vehicleCount = quote.Vehicles.Where(X => !X.IsDeleted).Count();
        var driverCount = quote.Drivers.Where(X => !X.IsDeleted).Where(X => !X.IsExcluded).Count();

        if (vehicleCount - driverCount > maxAllowedExcessVehicles) { return ProgramEvaluationResult.MaximumExcessVehicles; }
      }
      return ProgramEvaluationResult.Clear;
    }

    /// <summary>
    /// Evaluate reads this without a null check, so callers must supply it. The county and ZIP
    /// records may be null and are then skipped.
    /// </summary>
    private ProgramDetails _programDetails = programDetails;
    private CountyDetails _countyDetails = countyDetails;
    private ZipCodeDetails _zipCodeDetails = zipCodeDetails;
    private readonly CatalogService _catalogService = catalogService;
  }
  /// <summary>
  /// Subclasses supply the construction logic. The catalog service is public so that they can pass
  /// it on to the evaluators they create.
  /// </summary>
  public abstract class AbstractProgramEvaluatorFactory(CatalogService catalogService) : IProgramEvaluatorFactory {
    public readonly CatalogService _catalogService = catalogService;

    public abstract IProgramEvaluator CreateProgramEvaluator(ProgramDetails programDetails, CountyDetails countyDetails, ZipCodeDetails zipCodeDetails);
  }
}
