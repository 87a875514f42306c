using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

/// <summary>
/// Ensures that driver marked as "Mature" have the required information.
/// Mature drivers must be at least 55 years of age at the effective date of the quote
/// and must have a certificate date within the last 3 years.
/// </summary>
public class MatureDriverDiscount(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "F0A1B2C3-D4E5-6F7A-1B2C-3D4E5F6A7B8C";

    public override string RuleName => "Mature Driver Discount";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        // The effective date is converted to the program's time first, so the age and certificate
        // windows use the program-local date.
        var effectiveDate = subject.EffectiveDate.ToProgramTime(subject.ProgramId).DateTime;

        // A null date and DateTime.MinValue both count as missing. Each mature driver can record
        // one age failure and one certificate failure.
        foreach (var driver in subject.Drivers.Where(d => !d.IsDeleted && d.IsMatureDriver))
        {
            // Check if driver is at least 55 years of age at effective date
            if ((driver.DateOfBirth ?? DateTime.MinValue) != DateTime.MinValue)
            {
                // A driver born exactly 55 years before the effective date qualifies. One born a
                // day later fails.
                var minimumDateOfBirth = effectiveDate.AddYears(-55);
                if (driver.DateOfBirth > minimumDateOfBirth)
                {
                    Fail($"Driver {driver.DriverNumber} must be at least 55 years old on the effective date to qualify for the mature driver discount.", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }

            }
            else
            {
                // If DOB is missing, validation fails
                Fail($"Driver {driver.DriverNumber} is marked as mature but does not have a date of birth to verify age requirement.", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
            }

            // Check certificate date exists and within specified range
            if ((driver.CertificateDate ?? DateTime.MinValue) != DateTime.MinValue)
            {
                // The window is inclusive. A certificate dated exactly three years before the
                // effective date passes, and one dated on the effective date passes.
                var threeYearsAgo = effectiveDate.AddYears(-3);
                if (driver.CertificateDate < threeYearsAgo)
                {
                    Fail($"Driver {driver.DriverNumber} has a mature driver certificate date that is more than 3 years old.", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }

                if (driver.CertificateDate > effectiveDate)
                {
                    Fail($"Driver {driver.DriverNumber} has a mature driver certificate date that is after the effective date of the quote.", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }
            }
            else
            {
                // If certificate date is missing, validation fails
                Fail($"Driver {driver.DriverNumber} is marked as mature but does not have a certificate date.", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }
}
