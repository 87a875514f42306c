/*
 * Rejects a quote that has no non-deleted insured, location, driver or vehicle. It checks those
 * four collections in that order and returns at the first one that fails, so only one missing item
 * is reported per run.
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

public class MinimumViableAutoQuote(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "F2A3B4C5-D6E7-8F9A-3B4C-5D6E7F8A9B0C";

    public override string RuleName => "Minimum Viable Auto Quote";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // A null quote throws instead of failing. The parameter name passed is the type name
        // "Quote", not "subject".
        if (subject == null)
            throw new ArgumentNullException(nameof(Quoting.Framework.Entities.Quote));

        // A collection that holds only deleted entries counts as missing. For example, a quote
        // with two insureds that are both marked deleted fails here.
        if (subject.Insureds.IsNullOrEmpty() || !subject.Insureds.Any(i=>!i.IsDeleted))
        {
            return Fail("Quote must have at least one Insured.", QuoteScope.Quote, string.Empty, RuleName);
        }
        
        if (subject.Locations.IsNullOrEmpty() || !subject.Locations.Any(l => !l.IsDeleted))
        {
            return Fail("Quote must have at least one Location.", QuoteScope.Quote, string.Empty, RuleName);
        }

        if (subject.Drivers.IsNullOrEmpty() || !subject.Drivers.Any(d=> !d.IsDeleted))
        {
            return Fail("Quote must have at least one Driver.", QuoteScope.Quote, string.Empty, RuleName);
        }

        if (subject.Vehicles.IsNullOrEmpty() || !subject.Vehicles.Any(v => !v.IsDeleted))
        {
            return Fail("Quote must have at least one Vehicle.", QuoteScope.Quote, string.Empty, RuleName);
        }
        
        // Reached only when all four checks pass. It returns the base rule's IsValid.
        return IsValid;
    }
}
