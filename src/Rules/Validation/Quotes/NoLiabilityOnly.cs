/*
 * Requires each non-deleted vehicle whose non-deleted coverage 1001 has a nonzero limit to also
 * have a non-deleted coverage 1006 with a nonzero limit. Each offending vehicle records its own
 * failure, and the accumulated IsValid is returned.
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

public class NoLiabilityOnly(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "D8E9F0A1-B2C3-4D5E-9F0A-1B2C3D4E5F6A";

    public override string RuleName => "No Liability Only";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        if (subject.Vehicles.IsNullOrEmpty()) return true;

        foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
        {
            // A vehicle with no coverages is skipped, so it passes.
            if (vehicle.Coverages.IsNullOrEmpty()) continue;

            // Coverage code 1001 = BI, 1006 = PD
            var bi = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1001 && !cov.IsDeleted);
            // A limit id of 0 counts as not selected. A 1001 coverage that is present with limit 0
            // imposes no requirement.
            if(bi != null && bi.CoverageLimitId != 0)
            {
                // pip holds the 1006 coverage's limit id. It falls back to 0 when that coverage is
                // missing or deleted, and both of those cases fail the vehicle.
                int pip = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1006 && !cov.IsDeleted)?.CoverageLimitId ?? 0;
                if (pip == 0)
                {
                   // The failure is scoped to the quote with an empty id, so the vehicle is
                   // identified only by the number in the message.
                   Fail($"Vehicle {vehicle.VehicleNumber} must have Physical Damage (Comprehensive) coverage to have Bodily Injury coverage", QuoteScope.Quote, string.Empty, RuleName);
                }
            }
        }

        return IsValid;
    }
}
