/*
 * Requires each non-deleted vehicle to have at least one non-deleted coverage with a limit id
 * above 0, recording one failure for each vehicle that has none.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class CoveragesMinimumRequirements : PortalValidationRule<Quote>
{
    public CoveragesMinimumRequirements(IValidator<Quote> parent) : base(parent)
    {
    }

    public override string Key => "24AD9114-030D-44AC-B1C5-EC7290CD5E4C";

    public override string RuleName => "Coverages Minimum Requirements";

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        if (subject.Vehicles == null)
            return true;

        var ValidVehicles = subject.Vehicles.Where(X => !X.IsDeleted);

        foreach (var vehicle in ValidVehicles)
        {
            var message = $"Vehicle {vehicle.VehicleNumber} must contain at least one active coverage.";

            // The comparison to false matters. An empty list gives Any false and fails, but a null
            // Coverages makes the left side null, which is not false, so that vehicle records no
            // failure.
            if (vehicle.Coverages?.Any(X => !X.IsDeleted && X.CoverageLimitId > 0) == false)
            {
                Fail(message, QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, this.RuleName);
            }
        }

        return base.IsValid;
    }
}
