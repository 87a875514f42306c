using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

//<summary>
// Validates that blocked drivers return a stoplight
// Applies to: Quote Driver Level
//</summary>
public class WatchlistValidation(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "A721DAB1-2C23-49EF-A813-0D88C67CBFC3";

    public override string RuleName => "Watchlist Validation";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // A null or empty driver list passes.
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        // Excluded and deleted drivers are not checked, so a blocked driver who is excluded does
        // not stop the quote.
        foreach (Driver driver in subject.Drivers.Where(d => !d.IsDeleted && !d.IsExcluded))
        {
            if (driver.Metadata != null) // Only drivers with watchlist matches should have this set in metadata.
            {
                // A missing value becomes an empty string and passes. Only "Block", ignoring case,
                // stops rating; other match results pass.
                if ((driver.Metadata.Get<string>("WatchlistMatchResult") ?? string.Empty).Equals("Block", StringComparison.CurrentCultureIgnoreCase))
                {
                    Fail($"Driver {driver.DriverNumber} could not be rated. (dwl)", QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }
            }
        }

        return base.IsValid;
    }
}
