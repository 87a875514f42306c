/*
 * Checks that every non-deleted driver on a quote has the core fields a quote needs, and fails on
 * the first driver missing one; a null or empty driver list passes. Name and date of birth are
 * required of every such driver, while marital status, employment status and license status are
 * required only when the driver is not excluded.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class DriverMinimumRequirements(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key { get => "CFE837AC-68AA-4E14-B27E-28650A4D360F"; }
    
    public override string RuleName { get => "Driver Minimum Requirements"; }

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        // No drivers means nothing to check, so the rule passes outright.
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        // Returning from inside the loop means only the first failing driver is reported, and the
        // message is the same generic text whichever field was missing.
        foreach (Driver d in subject.Drivers.Where(X => !X.IsDeleted))
        {
            string message = $"Driver {d.DriverNumber} fails to meet the minimum requirements.";

            if (string.IsNullOrWhiteSpace(d.FirstName))
            {
                return Fail(message, QuoteScope.Driver, d.Uuid ?? string.Empty, RuleName);
            }

            if (string.IsNullOrWhiteSpace(d.LastName))
            {
                return Fail(message, QuoteScope.Driver, d.Uuid ?? string.Empty, RuleName);
            }

            // A null date of birth is folded into DateTime.MinValue, so a missing date and the
            // default date both fail.
            if ((d.DateOfBirth ?? DateTime.MinValue) == DateTime.MinValue)
            {
                return Fail(message, QuoteScope.Driver, d.Uuid ?? string.Empty, RuleName);
            }

            if (!d.IsExcluded)
            {
                if (d.MaritalStatusId == 0)
                {
                    return Fail(message, QuoteScope.Driver, d.Uuid ?? string.Empty, RuleName);
                }

                if (d.EmploymentStatusId == 0)
                {
                    return Fail(message, QuoteScope.Driver, d.Uuid ?? string.Empty, RuleName);
                }

                // A null LicenseInfo counts as a status id of 0 and fails.
                if ((d.LicenseInfo?.LicenseStatusId ?? 0) == 0)
                {
                    return Fail(message, QuoteScope.Driver, d.Uuid ?? string.Empty, RuleName);
                }
            }
        }

        return IsValid;
    }
}
