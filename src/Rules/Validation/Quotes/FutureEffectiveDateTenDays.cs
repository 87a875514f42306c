/*
 * Fails a quote whose effective date, taken as a calendar day in the program's time, is more than
 * ten days after today.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class FutureEffectiveDateTenDays(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key { get => "F6A7B8C9-D0E1-2F3A-7B8C-9D0E1F2A3B4C"; }

    public override string RuleName { get => "Future Effective Date Ten Days"; }

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        ArgumentNullException.ThrowIfNull(subject, "Quote");

        // Both values go through ToProgramTime and .Date, so the comparison counts whole days
        // whatever the time of day.
        DateTime effectiveDate = subject.EffectiveDate.ToProgramTime(subject.ProgramId).Date;
        DateTime today         = DateTimeOffset.UtcNow.ToProgramTime(subject.ProgramId).Date;
        // The cutoff is inclusive: with today as day 0 the cutoff is day 10, so an effective date
        // on day 10 passes and day 11 fails. Past dates are not rejected here.
        DateTime cutoffDate    = today.AddDays(10);

        if (effectiveDate > cutoffDate)
        {
            string message = "Effective date cannot be more than 10 days in the future.";
            return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
        }

        return IsValid;
    }
}
