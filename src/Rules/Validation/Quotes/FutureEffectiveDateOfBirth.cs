/*
 * Flags every non-deleted driver, excluded or not, whose date of birth is after the quote's
 * effective date. Each such driver gets one driver-scoped failure, and the loop runs through the
 * whole list.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class FutureEffectiveDateOfBirth(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key { get => "C7030A16-9154-4FF2-B423-0D9BC3415AB4"; }

    public override string RuleName { get => "Future Effective Date of Birth"; }

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        foreach (Driver driver in subject.Drivers.Where(d => !d.IsDeleted))
        {
            // Null and DateTime.MinValue mean no date of birth was entered, so these are skipped
            // rather than failed. The comparison uses the raw values, without the ToProgramTime
            // conversion or .Date truncation used by the effective date rules.
            if (driver.DateOfBirth != null && driver.DateOfBirth != DateTime.MinValue
                                           && driver.DateOfBirth > subject.EffectiveDate)
            {
                string message = $"Driver {driver.DriverNumber} has a Date of Birth that is after the Quote Effective Date.";
                Fail(message, QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }
}
