/*
 * Requires each non-deleted vehicle whose non-deleted coverage 1006 has a nonzero limit to also
 * carry a non-deleted coverage 1001 with a nonzero limit. The loop keeps going after a failure, so
 * each offending vehicle gets a message, and the accumulated IsValid is returned.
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

public class NoPhysicalDamageOnly(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "C7D8E9F0-A1B2-4C3D-8E9F-0A1B2C3D4E5F";

    public override string RuleName => "No Physical Damage Only";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // With no vehicles, the rule passes.
        if (subject.Vehicles.IsNullOrEmpty()) return true;

        foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
        {
            // A vehicle with no coverage list is skipped.
            if (vehicle.Coverages.IsNullOrEmpty()) continue;

            // Coverage code 1001 = BI, 1006 = PD
            var pip = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1006 && !cov.IsDeleted);
            // A 1006 coverage with limit id 0 counts as unselected and triggers nothing.
            if(pip != null && pip.CoverageLimitId != 0)
            {
                // A missing or deleted 1001 coverage becomes 0 through the null fallback, so it
                // fails just like an explicit limit of 0.
                if ((vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1001 && !cov.IsDeleted)?.CoverageLimitId ?? 0) == 0)
                {
                   // The failure is quote-scoped with an empty id, and the vehicle number appears
                   // only in the message text.
                   Fail($"Vehicle {vehicle.VehicleNumber} must have Bodily Injury coverage to have Physical Damage (Comprehensive) coverage", QuoteScope.Quote, string.Empty, RuleName);
                }
            }
        }

        return IsValid;
    }
}
