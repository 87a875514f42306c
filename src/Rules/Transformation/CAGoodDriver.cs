/*
 * Decides, for each non-deleted driver on a quote, whether the driver is a good driver. Transform
 * first copies the quote's program ids into fields that every catalog lookup reads. For each
 * driver it then clears IsGoodDriver and sets it back to true only when the license status is
 * valid and every disqualifying check returns false. The checks compare the driver's non-deleted
 * violations with a violation catalog and a license status catalog. Both catalogs come from the
 * parent transformer's CatalogService and are cached, so once a non-empty list is loaded, every
 * later call on this instance reuses it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Transformers.Interfaces;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using ViolationSeverity = CysaRio.Quoting.Framework.Enums.ViolationSeverity;

namespace CysaRio.AgencyPortal.Logic.Rules.Transformation;

public class CAGoodDriver : AbstractTransformationRule<Quote>
{
    public CAGoodDriver(ITransformer<Quote> parent)
        : base(parent)
    {
    }

    public override Quote Transform(Quote source, params object[] additionalParameters)
    {
        // These must be assigned before any check runs, because ViolationList and
        // GetLicenseStatusTypes read them on their first load.
        ProgramId          = source.ProgramId;
        ProgramVersionId   = source.ProgramVersionId;

        // Deleted drivers are not visited, so their IsGoodDriver value is left as it was.
        var drivers = source.Drivers.Where(X => !X.IsDeleted);
        foreach (var driver in drivers)
        {
            // The flag is cleared first so that excluded drivers and drivers who fail any check
            // end up false rather than keeping an earlier value.
            driver.IsGoodDriver = false;
            if (driver.IsExcluded)
            {
                continue;
            }

            // The quote's effective date is converted with ToProgramTime for the quote's program,
            // and its DateTime part anchors every 3-year, 10-year and 30-day window below.
            var standardizedEffectiveDate = source.EffectiveDate.ToProgramTime(source.ProgramId).DateTime;
            // The && chain stops at the first check that fails. When the status code is "valid" it
            // cannot also be "foreign", so InternationalDriver is false whenever it is reached,
            // and LicensedLessThanThreeYears then reads DateLicensed.
            if (DriverHasValidLicense(driver)
                && !InternationalDriver(driver)
                && !LicensedLessThanThreeYears(driver, standardizedEffectiveDate)
                && !DriverHasAtFaultBI(driver, standardizedEffectiveDate)
                && !DriverHasAccidentsOrPoints(driver, standardizedEffectiveDate)
                && !SpecificViolation3Years(driver, standardizedEffectiveDate)
                && !SpecificViolationsWithin10Years(driver, standardizedEffectiveDate)
                && !ExpirationOver30DaysOld(driver, standardizedEffectiveDate)
                && !ExpirationNeverReinstated(driver, standardizedEffectiveDate)
                && !ReinstatementWithin3Years(driver, standardizedEffectiveDate)
                && !InsufficientDrivingExperienceCheck(driver, standardizedEffectiveDate))
            {
                driver.IsGoodDriver = true;
            }
        }

        return source;
    }

    private bool DriverHasValidLicense(Driver driver)
    {
        if (driver.LicenseInfo is null)
        {
            return false;
        }

        // An unknown LicenseStatusId, or a null LicenseInfo, gives no "valid" code and therefore
        // counts as not valid. The comparison is an exact, case-sensitive string match.
        return GetLicenseStatusTypes(ProgramId, ProgramVersionId).FirstOrDefault(x => x.LicenseStatusId == driver.LicenseInfo.LicenseStatusId )?.Code == "valid";
    }

    private bool ExpirationNeverReinstated(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        var suspensionCode      = "Suspension";
        var reinstatementCode   = "Reinstatement from suspension";
        var expirationCode      = "Expiration";
        var renewalCode         = "Renewal of expired license";

        // A code missing from the catalog yields id 0, so only violations with ViolationListId 0
        // would match that code.
        var suspensionId    = ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(X => X.Code == suspensionCode)?.ViolationListId ?? 0;
        var reinstatementId = ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(X => X.Code == reinstatementCode)?.ViolationListId ?? 0;
        var expirationId    = ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(X => X.Code == expirationCode)?.ViolationListId ?? 0;
        var renewalId       = ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(X => X.Code == renewalCode)?.ViolationListId ?? 0;

        // suspensions without reinstatement
        foreach (var suspension in driver.Violations.Where(X => !X.IsDeleted && X.ViolationListId == suspensionId))
        {
            // Only suspensions dated on or before three years before the effective date are
            // tested. For example, a suspension from four years ago with no later reinstatement
            // returns true, while one from two years ago is skipped here.
            if (suspension.IncidentDate > effectiveDate.AddYears(-3))
            {
                continue;
            }

            // Any later non-deleted reinstatement clears the suspension, however long after the
            // suspension it came.
            var hasReinstatement = driver.Violations.Any(X => !X.IsDeleted && X.ViolationListId == reinstatementId && X.IncidentDate > suspension.IncidentDate);
            if (hasReinstatement)
            {
                continue;
            }

            driver.IsGoodDriver = false;
            return true;
        }

        // expirations without renewal
        foreach (var expiration in driver.Violations.Where(X => !X.IsDeleted && X.ViolationListId == expirationId))
        {
            if (expiration.IncidentDate > effectiveDate.AddYears(-3))
            {
                continue;
            }

            // An expiration is cleared by any later renewal, with no 30-day limit. The 30-day rule
            // is enforced only in ExpirationOver30DaysOld.
            var hasRenewal = driver.Violations.Any(X => !X.IsDeleted && X.ViolationListId == renewalId && X.IncidentDate > expiration.IncidentDate);
            if (hasRenewal)
            {
                continue;
            }

            driver.IsGoodDriver = false;
            return true;
        }

        return false;
    }

    /// <summary>
    /// If this is a foreign/international driver
    /// </summary>
    public virtual bool InternationalDriver(Driver driver)
    {
        if (driver.LicenseInfo is null)
        {
            return false;
        }

        // Uses the same status lookup as DriverHasValidLicense but matches the code "foreign". A
        // null LicenseInfo is not treated as international.
        return GetLicenseStatusTypes(ProgramId, ProgramVersionId).FirstOrDefault(x => x.LicenseStatusId == driver.LicenseInfo.LicenseStatusId )?.Code == "foreign";
    }

    private bool LicensedLessThanThreeYears(Driver driver, DateTime effectiveDate)
    {
        // A missing date becomes DateTime.MinValue and is treated as having less than three years
        // of licensing.
        var dateLicensed = !InternationalDriver(driver)
            ? driver.LicenseInfo?.DateLicensed ?? DateTime.MinValue
            : driver.LicenseInfo?.IntDateLicensed ?? DateTime.MinValue;

        if (dateLicensed == DateTime.MinValue)
        {
            return true;
        }

        // verify 3 years since license obtained
        return dateLicensed > effectiveDate.AddYears(-3);
    }

    private bool DriverHasAtFaultBI(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        // Catalog entries with severity PointValue5 are the ones counted here. A matching
        // violation dated on or after three years before the effective date disqualifies the
        // driver.
        var biAccidents = ViolationList(ProgramId, ProgramVersionId)
                          .Where(v => v.Severity == ViolationSeverity.PointValue5)
                          .Select(v => v.ViolationListId)
                          .ToArray();

        return driver.Violations
                     .Where(v => !v.IsDeleted)
                     .Any(v =>
                              v.IncidentDate >= effectiveDate.AddYears(-3)
                              && biAccidents.Contains(v.ViolationListId));
    }

    private bool DriverHasAccidentsOrPoints(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        // A PointValue5_NotInSB614 violation disqualifies the driver at any age, because the check
        // below applies no date window.
        var violationsWithSeverityPD = ViolationList(ProgramId, ProgramVersionId)?.Where(v => v.Severity == ViolationSeverity.PointValue5_NotInSB614).Select(v => v.ViolationListId).ToArray() ?? [];
        var accidentViolations       = ViolationList(ProgramId, ProgramVersionId)?.Where(v => v.IsAccident).Select(v => v.ViolationListId).ToArray() ?? [];

        if (driver.Violations.Where(v => !v.IsDeleted).Any(v => violationsWithSeverityPD.Contains(v.ViolationListId)))
        {
            return true;
        }

        // Violations older than three years and accident violations are skipped. Any other
        // violation whose catalog entry has more than zero DMVPoints disqualifies the driver. For
        // example, a non-accident violation from two years ago carrying one point returns true,
        // while a zero-point violation or one with no catalog entry does not.
        foreach (var violation in driver.Violations.Where(v => !v.IsDeleted))
        {
            if (violation.IsDeleted || violation.IncidentDate < effectiveDate.AddYears(-3) ||
                accidentViolations.Contains(violation.ViolationListId))
            {
                continue;
            }

            if ((ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(X => X.ViolationListId == violation.ViolationListId)?.DMVPoints ?? 0) <= 0)
            {
                continue;
            }

            return true;
        }

        return false;
    }

    private bool SpecificViolation3Years(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        // Only the first catalog entry with state code 12500A is used. If no such entry exists,
        // the check cannot fail.
        int unlicenseDriverViolation = ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(v => v.StateCode == "12500A")?.ViolationListId ?? 0;
        if (unlicenseDriverViolation == 0)
        {
            return false;
        }

        // Driver had an unlicensed to drive with a conviction date in the past 3 years.
        if (driver.Violations.Any(X => !X.IsDeleted && X.IncidentDate >= effectiveDate.AddYears(-3)
                                                    && (X.ConvictionDate ?? DateTime.MinValue) != DateTime.MinValue
                                                    && X.ViolationListId == unlicenseDriverViolation))
        {
            return true;
        }

        return false;
    }

    private bool SpecificViolationsWithin10Years(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        // Catalog StateCode values are compared for an exact match against this list.
        var statementCodeList = new string[] { "23140", "23152", "23153", "23550", "23566", "23175", "191.5", "192.5" };

        foreach (var violation in driver.Violations.Where(X => !X.IsDeleted))
        {
            // Here the ten-year window is measured on ConvictionDate, so violations without a
            // conviction are ignored. For example, a conviction nine years ago under code 23152
            // returns true, while one eleven years ago is skipped.
            if (!violation.ConvictionDate.HasValue || violation.ConvictionDate.Value < effectiveDate.AddYears(-10))
            {
                continue;
            }

            var result = ViolationList(ProgramId, ProgramVersionId)
                         ?.FirstOrDefault(X => X.ViolationListId == violation.ViolationListId);

            if (result is null || string.IsNullOrEmpty(result.StateCode) ||
                Array.IndexOf(statementCodeList, result.StateCode) < 0)
            {
                continue;
            }

            // Driver has a specific violation within 10 years
            return true;
        }

        return false;
    }

    private bool ExpirationOver30DaysOld(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        // defined suspension, reinstatement, expiration, and renewal violation codes
        var excludedViolations = new[]
                                 {
                                     "Suspension", "Reinstatement from suspension", "Expiration",
                                     "Renewal of expired license",
                                 };

        // Driver has an expiration of their license that was not renewed within 30 days 
        // or has a violation of suspension that was not reinstated.
        foreach (var violation in driver.Violations.Where(X => !X.IsDeleted))
        {
            var result = ViolationList(ProgramId, ProgramVersionId)
                         .FirstOrDefault(X => X.ViolationListId == violation.ViolationListId);

            if (result is null)
            {
                continue;
            }

            var isDui = result.IsDUI;

            // Non-DUI violations count for three years and DUI violations for ten. Anything newer
            // than 30 days before the effective date is also skipped, which gives a renewal time
            // to appear.
            if (violation.IncidentDate < effectiveDate.AddYears(-3) && !isDui)
            {
                continue;
            }

            if (violation.IncidentDate < effectiveDate.AddYears(-10) && isDui)
            {
                continue;
            }

            if (violation.IncidentDate > effectiveDate.AddDays(-30))
            {
                continue;
            }

            if (result is null)
            {
                continue;
            }

            // Only the suspension, reinstatement, expiration and renewal codes are looked at.
            if (Array.IndexOf(excludedViolations, result?.Code ?? string.Empty) < 0)
            {
                continue;
            }

            // A reinstatement or renewal does not count itself: it clears a suspension it follows,
            // or an expiration it follows within 30 days.
            if (result.Code is "Reinstatement from suspension" or "Renewal of expired license")
            {
                continue;
            }

            var clearedBy = result.Code == "Expiration" ? "Renewal of expired license" : "Reinstatement from suspension";
            var clearedUntil = result.Code == "Expiration" ? violation.IncidentDate.AddDays(30) : DateTime.MaxValue;
            // For example, take an expiration 100 days before the effective date. A renewal 20
            // days after the expiration clears it. A renewal 40 days after falls past
            // clearedUntil, so the method returns true.
            if (driver.Violations.Any(X => !X.IsDeleted && X.IncidentDate > violation.IncidentDate && X.IncidentDate <= clearedUntil
                    && ViolationList(ProgramId, ProgramVersionId).FirstOrDefault(V => V.ViolationListId == X.ViolationListId)?.Code == clearedBy))
            {
                continue;
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Driver had a reinstatement within the last 3 years.
    /// </summary>
    protected bool ReinstatementWithin3Years(Driver driver, DateTime effectiveDate)
    {
        if (driver.Violations.IsNullOrEmpty())
        {
            return false;
        }

        // If the catalog has no reinstatement code, the method returns false. A suspension older
        // than three years with a recent reinstatement passes ExpirationNeverReinstated but still
        // fails here.
        int licenseReinstatementViolation = ViolationList(ProgramId, ProgramVersionId)?.FirstOrDefault(X => X.Code == "Reinstatement from suspension")?.ViolationListId ?? 0;
        if (licenseReinstatementViolation == 0)
        {
            return false;
        }

        if (driver.Violations.Any(X => !X.IsDeleted && X.ViolationListId == licenseReinstatementViolation
                                                    && X.IncidentDate >= effectiveDate.AddYears(-3)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// First rule.  Driver has Insufficient Driving Experience 
    /// </summary>
    /// <param name="driver">the driver under evaluation</param>
    /// <param name="effectiveDate">effective date of the quote</param>
    private bool InsufficientDrivingExperienceCheck(Driver driver, DateTime effectiveDate)
    {
        // Only DateLicensed is read, even for foreign licenses. A missing date makes the driver
        // fail.
        var dateLicensed = driver.LicenseInfo?.DateLicensed ?? DateTime.MinValue;
        if (dateLicensed == DateTime.MinValue)
        {
            // This shouldn't ever be the case on quotes coming from PP because it is a required field there
            return true;
        }

        // Driver has less than one month of experience
        if (dateLicensed > effectiveDate.AddMonths(-1))
        {
            return true;
        }

        // Driver has <3 years of driving experience
        if (dateLicensed > effectiveDate.AddYears(-3))
        {
            return true;
        }

        return false;
    }

    private CatalogService GetCatalogs()
    {
        // The cast throws InvalidCastException if the parent is not an AbstractRateTransformer. A
        // null CatalogService throws InvalidOperationException.
        return ((AbstractRateTransformer)Transformer).CatalogService ?? throw new InvalidOperationException("Parent transformer must have a CatalogService");
    }

    /// <summary>
    /// An empty list means not yet loaded. An empty catalog result is therefore fetched again on
    /// every call.
    /// </summary>
    private List<ViolationListItem> _violationList = new List<ViolationListItem>();
    private List<LicenseStatusType> _licenseStatusList = new List<LicenseStatusType>();

    private int ProgramId;
    private int ProgramVersionId;

    private List<ViolationListItem> ViolationList(int programId, int programVersionId)
    {
	    // The program id arguments matter only on the first successful load. After that the cached
	    // list is returned regardless of them.
	    if (!_violationList.IsNullOrEmpty())
	    {
		    return _violationList;
	    }

	    _violationList = GetCatalogs()?.GetViolationList(programId, programVersionId) ?? [];

	    return _violationList;
    }

    private List<LicenseStatusType> GetLicenseStatusTypes(int programId, int programVersionId)
    {
	    // Uses the same caching rule as ViolationList: a non-empty list is kept for the life of
	    // the instance.
	    if (!_licenseStatusList.IsNullOrEmpty())
	    {
		    return _licenseStatusList;
	    }

	    _licenseStatusList = GetCatalogs()?.GetLicenseStatuses(programId, programVersionId) ?? [];

	    return _licenseStatusList;
    }
}
