/*
 * Reports one quote-level failure for each license number that two or more active drivers share.
 * Before grouping, it leaves out drivers that are deleted, excluded, have no license number, or
 * have the license status whose code is "foreign". Numbers are compared after trimming and
 * upper-casing.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.AgencyPortal.Logic.Validators;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class DuplicateDriversLicense(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key { get => "A1B2C3D4-E5F6-7A8B-2C3D-4E5F6A7B8C9D"; }

    public override string RuleName { get => "Duplicate Drivers License"; }

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        // Reaches catalogService through the parent validator, and the cast throws
        // InvalidCastException if Validator is not an AbstractPortalValidator<Quote>. When no
        // status has code "foreign" the id becomes -1, so the filter below drops only drivers
        // whose status id is -1.
        int foreignLicenseStatusId = ((AbstractPortalValidator<Quote>)(object)Validator).catalogService.GetLicenseStatuses(subject.ProgramId, subject.ProgramVersionId)
                                   .FirstOrDefault(Ls => Ls.Code.Equals("foreign", StringComparison.CurrentCultureIgnoreCase))?.LicenseStatusId ?? -1;

        List<Driver> activeDrivers = [.. subject.Drivers
            .Where(d => !d.IsDeleted && !d.IsExcluded
                        && !string.IsNullOrWhiteSpace(d.LicenseInfo?.LicenseNumber)
                        && d.LicenseInfo?.LicenseStatusId != foreignLicenseStatusId)];

        // With fewer than two eligible drivers no duplicate is possible.
        if (activeDrivers.Count < 2)
        {
            return true;
        }

        List<IGrouping<string, Driver>> duplicates = [.. activeDrivers
            .GroupBy(d => d.LicenseInfo!.LicenseNumber?.Trim().ToUpperInvariant())
            .Where(g => g.Count() > 1)];

        foreach (IGrouping<string, Driver> group in duplicates)
        {
            string driverNumbers = string.Join(", ", group.Select(d => d.DriverNumber));
            string message = $"Drivers {driverNumbers} have the same driver's license number: {group.Key}";
            // One failure per group, for example "Drivers 1, 3 have the same driver's license
            // number: AB123".
            Fail(message, QuoteScope.Quote, string.Empty, RuleName);
        }

        return IsValid;
    }
}
