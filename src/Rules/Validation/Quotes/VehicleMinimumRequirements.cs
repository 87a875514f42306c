/*
 * Checks that each non-deleted vehicle on a quote has the fields needed for rating filled in,
 * treating a zero number and blank text as missing. Each missing field raises its own failure with
 * the same vehicle-scoped message. A vehicle lacking year, make and model therefore produces three
 * identical failures against its Uuid. The result comes from the base class's IsValid after the
 * loop.
 */
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;




//<summary>
// Validates that all vehicles on the quote meet the minimum requirements for rating.
// Applies to: Quote Vehicle Level
//</summary>
public class VehicleMinimumRequirements(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "{01801281-F992-4A42-A8BE-4971EE394982}";

    public override string RuleName => "Vehicle Minimum Requirements";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // Only a null list exits early; an empty list runs the loop zero times, so both cases
        // pass.
        if (subject.Vehicles == null)
        {
            return true;
        }
        else
        {
            foreach (Vehicle v in subject.Vehicles.Where(X => !X.IsDeleted))
            {
                // The message names only the vehicle number, not which field is missing.
                string errorMessage = $"Vehicle {v.VehicleNumber} fails to meet the minimum requirements.";

                if (v.Year == 0)
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                // IsNullOrWhiteSpace treats null, empty and whitespace-only text alike, so a make
                // of "  " fails.
                if (string.IsNullOrWhiteSpace(v.Make))
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                if (string.IsNullOrWhiteSpace(v.Model))
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                if (string.IsNullOrWhiteSpace(v.LicensePlate))
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                if (v.PrimaryUseTypeId == 0)
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                if (v.OwnershipTypeId == 0)
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                if (v.AnnualMileage == 0)
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }
                // Only exactly zero fails here; a negative or small positive value passes this
                // check.
                if (v.ActualCashValue == 0)
                {
                    Fail(errorMessage, QuoteScope.Vehicle, v.Uuid ?? string.Empty, RuleName);
                }

            }
        }
        return base.IsValid;
    }
}
