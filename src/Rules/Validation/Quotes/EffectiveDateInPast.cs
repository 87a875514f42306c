/*
 * Fails a quote whose effective date falls on a calendar day before today, with both days taken in
 * the quote program's time through ToProgramTime.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class EffectiveDateInPast(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key { get => "2EE18AB4-BB3C-4EFF-8E68-14A5E74B2CBD"; }

    public override string RuleName { get => "Effective date is in the past"; }

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        // A null quote throws ArgumentNullException named "Quote" instead of failing at the first
        // property access.
        ArgumentNullException.ThrowIfNull(subject, "Quote");

        // Dropping the time of day with .Date means an effective date earlier today still passes;
        // only a day before today fails.
        DateTime effectiveDate = subject.EffectiveDate.ToProgramTime(subject.ProgramId).Date;
        DateTime today         = DateTimeOffset.UtcNow.ToProgramTime(subject.ProgramId).Date;

        if (effectiveDate < today)
        {
            string message = "Effective date cannot be in the past.";
            return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
        }

        return IsValid;
    }
}
