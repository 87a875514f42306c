/*
 * Fails the quote when its transaction effective date falls on a calendar day before today. Both
 * the stored date and the current UTC instant are converted to the program's local time before
 * their time parts are dropped, so a same-day effective date passes regardless of the hour.
 */
using System;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class TransactionEffectiveDateInPast : PortalValidationRule<Quote>
    {
        public TransactionEffectiveDateInPast(IValidator<Quote> parent) : base(parent) { }
        public override string Key => "{0738F7FB-4529-418E-BC8F-9807BF51B866}";
        public override string RuleName => "Transaction Effective Date In Past";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            // A null quote throws ArgumentNullException carrying the name "Quote" rather than the
            // parameter name.
            ArgumentNullException.ThrowIfNull(subject, nameof(Quote));

            // Converting before taking .Date matters: an instant shortly after midnight UTC can
            // still fall on the previous day in a program time zone behind UTC.
            var transactionDate = DateTimeOffsetExtensions.ToProgramTime(subject.TransactionEffectiveDate, subject.ProgramId).Date;

            // Get today's date in program timezone (only compare dates, not times)
            var programToday = DateTimeOffsetExtensions.ToProgramTime(DateTimeOffset.UtcNow, subject.ProgramId).Date;

            // Compare only the date portion (ignore time) in program timezone
            if (transactionDate < programToday)
            {
                var msg = $"Trnsaction Effective date cannot be in the past.";
                // This returns Fail's result directly, which ends the check at the first and only
                // failure.
                return Fail(msg, QuoteScope.Quote, string.Empty, RuleName);
            }

            return IsValid;
        }
    }
}
