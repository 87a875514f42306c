/*
 * Fails any non-deleted vehicle that has a salvaged title and also carries coverage 1006 with a
 * nonzero limit. Every such vehicle gets its own vehicle-scoped failure, and the accumulated
 * IsValid is returned.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using System.Linq;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class NoSalvageVehicle(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "B8C9D0E1-F2A3-4B5C-9D0E-1F2A3B4C5D6E";

    public override string RuleName => "No Salvage Vehicle";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // With no vehicles there is nothing to check, so the rule passes.
        if (subject.Vehicles.IsNullOrEmpty()) return true;

        foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
        {
            // A vehicle without coverages cannot hold 1006, so it is skipped.
            if (vehicle.Coverages.IsNullOrEmpty()) continue;

            // Coverage code 1006 = PD
            var pd = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1006);
            // All three conditions must hold. A salvaged vehicle whose 1006 limit id is 0 passes,
            // and so does a salvaged vehicle with no 1006 coverage.
            if(pd != null && pd.CoverageLimitId != 0 && vehicle.IsSalvaged)
            {
                // The failure is tied to the vehicle's Uuid, or an empty id when the Uuid is null.
                Fail($"Vehicle {vehicle.VehicleNumber} cannot have Physical Damage (Comprehensive) coverage with a salvaged title.", QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }
}
