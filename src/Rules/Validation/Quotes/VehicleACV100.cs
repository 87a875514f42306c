/*
 * Flags each non-deleted vehicle on a quote whose actual cash value is below 100, raising one
 * vehicle-scoped failure per such vehicle and returning the base class's IsValid once the loop
 * ends.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

//<summary>
// Validates that vehicles have an ACV of at least $100.
// Applies to: Quote Vehicle Level
//</summary>
public class VehicleACV100(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "D0E1F2A3-B4C5-6D7E-1F2A-3B4C5D6E7F8A";

    public override string RuleName => "Vehicle ACV 100 Rule";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // A null or empty vehicle list passes without any checks.
        if (subject.Vehicles.IsNullOrEmpty())
        {
            return true;
        }

        foreach (Vehicle vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
        {
            // The comparison is strict: a value of exactly 100 passes and 99 fails.
            if (vehicle.ActualCashValue < 100)
            {
                // C0 formats the value as currency in the current culture with no decimal places.
                Fail($"Vehicle {vehicle.VehicleNumber} has an Actual Cash Value of {vehicle.ActualCashValue:C0}, which is less than the minimum required value of $100.", QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty,RuleName);
            }
        }

        return base.IsValid;
    }
}
