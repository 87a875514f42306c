using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class LocationMinimumRequirements(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "2216424C-EBC7-49F9-B9C6-6204D7CB3BBB";
    public override string RuleName => "Location meets minimum requirements";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        if (subject.Locations.IsNullOrEmpty())
        {
            return true;
        }

        // Deleted locations are not checked at all.
        foreach (var location in subject.Locations.Where(c => !c.IsDeleted))
        {
            // The same message is used for all four fields, so a location missing every field
            // records four identical failures under one Uuid. The message does not say which field
            // is blank.
            var defaultMessage = $"Location {location.LocationNumber} fails to meet the minimum requirements.";
            if (string.IsNullOrWhiteSpace(location.Address1))
            {
                Fail(defaultMessage, QuoteScope.Location, location.Uuid ?? string.Empty, RuleName);
            }

            if (string.IsNullOrWhiteSpace(location.City))
            {
                Fail(defaultMessage, QuoteScope.Location, location.Uuid ?? string.Empty, RuleName);
            }

            if (string.IsNullOrWhiteSpace(location.State))
            {
                Fail(defaultMessage, QuoteScope.Location, location.Uuid ?? string.Empty, RuleName);
            }

            if (string.IsNullOrWhiteSpace(location.PostalCode))
            {
                Fail(defaultMessage, QuoteScope.Location, location.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }
}
