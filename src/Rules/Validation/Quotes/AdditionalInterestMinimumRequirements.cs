/*
 * Checks every non-deleted additional interest on a quote for seven required values, recording one
 * failure for each missing value, scoped to that interest's Uuid. The result is base.IsValid, so
 * the outcome comes from the failures recorded through Fail rather than from a local flag.
 */
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System.IO.Compression;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class AdditionalInterestMinimumRequirements : PortalValidationRule<Quote>
{
    public AdditionalInterestMinimumRequirements(IValidator<Quote> parent) : base(parent)
    {
    }

    public override string Key => "0720317A-3362-47E2-B41D-4E527FE52BB9";

    public override string RuleName => "Additional Interest Minumum Requirements";

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        // A null list passes at once, and an empty list passes too because the loop body never
        // runs.
        if (subject.AdditionalInterests == null) return true;

        var ValidAdditionalInterests = subject.AdditionalInterests
            .Where(X => !X.IsDeleted);

        foreach (var additionalInterest in ValidAdditionalInterests)
        {
            // All seven checks share this message, so failures differ only in count: an interest
            // with VehicleNumber 0 and a blank City records two identical failures.
            var message = $"Additional Interest fails to meet the minimum requirements";

            // The checks do not stop at the first miss. For the numeric ids, 0 counts as missing,
            // and for the strings, null, empty or whitespace counts as missing.
            if (additionalInterest.VehicleNumber == 0)
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }

            if (additionalInterest.InterestTypeId == 0)
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }

            if (string.IsNullOrWhiteSpace(additionalInterest.Name))
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }

            if (string.IsNullOrWhiteSpace(additionalInterest.Address1))
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }

            if (string.IsNullOrWhiteSpace(additionalInterest.City))
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }

            if (string.IsNullOrWhiteSpace(additionalInterest.State))
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }

            if (string.IsNullOrWhiteSpace(additionalInterest.PostalCode))
            {
                Fail(message, QuoteScope.AdditionalInterest, additionalInterest.Uuid ?? string.Empty, this.RuleName);
            }
        }

        return base.IsValid;
    }
}
