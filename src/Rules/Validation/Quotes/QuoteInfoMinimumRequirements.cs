/*
 * Rejects a quote that lacks basic fields. The checks run in order: an effective date, a term of
 * at least one, a non-deleted insured, and then that insured's first name, last name and email. It
 * returns at the first missing item, always with the same generic message.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using System;
using System.Linq;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class QuoteInfoMinimumRequirements(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "10FB6FDD-35D4-41E8-B3A6-D5A185FFDB6C";

    public override string RuleName => "Quote meets minimum requirements";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // A null quote throws instead of failing. The parameter name passed is "Quote".
        if (subject == null)
            throw new ArgumentNullException(nameof(Quoting.Framework.Entities.Quote));

        // Every check reports this same text, so the result does not say which field was missing.
        const string message = "Quote fails to meet the minimum required information. Please check your data and try again.";

        // DateTimeOffset.MinValue is taken to mean the effective date was never set.
        if(subject.EffectiveDate == DateTimeOffset.MinValue)
        {
            return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
        }

        // A term of 0 or any negative value fails.
        if (subject.Term < 1)
        {
            return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
        }

        // Insureds that are all marked deleted count as none.
        if (!subject.Insureds.Any(I => !I.IsDeleted))
        {
            return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
        }

        // Only the first non-deleted insured is examined. Later insureds are not checked for names
        // or email.
        var insured = subject.Insureds.FirstOrDefault(I => !I.IsDeleted);

        if(insured is not null)
        {
            // IsNullOrWhiteSpace means a name made only of spaces fails, just like null or empty.
            if(string.IsNullOrWhiteSpace(insured.FirstName))
            {
                return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
            }

            if (string.IsNullOrWhiteSpace(insured.LastName))
            {
                return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
            }

            if (string.IsNullOrWhiteSpace(insured.Email))
            {
                return Fail(message, QuoteScope.Quote, string.Empty, RuleName);
            }
        }
        

        return IsValid;
    }
}
