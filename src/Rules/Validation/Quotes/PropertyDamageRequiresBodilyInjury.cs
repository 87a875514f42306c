/*
 * Requires each non-deleted vehicle whose non-deleted coverage 1002 has a nonzero limit to also
 * have a non-deleted coverage 1001 with a nonzero limit. One vehicle-scoped failure is recorded
 * per offending vehicle, and the accumulated IsValid is returned.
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

public class PropertyDamageRequiresBodilyInjury(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "633266D0-6F5C-40E8-B587-F25BE7371CD9";

    public override string RuleName => "Property Damage Coverage Requires Bodily Injury Coverage";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // With no vehicles, the rule passes.
        if (subject.Vehicles.IsNullOrEmpty()) return true;

        foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
        {
            // A vehicle with no coverages is skipped and never fails.
            if (vehicle.Coverages.IsNullOrEmpty()) continue;

            // Coverage code 1001 = BI, 1002 = PD
            var pd = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1002 && !cov.IsDeleted);
            // A limit id of 0 counts as not selected. A 1002 entry present with limit 0 therefore
            // imposes no requirement.
            if(pd != null && pd.CoverageLimitId != 0)
            {
                // A missing or deleted 1001 coverage yields 0 through the ?? fallback and fails
                // the same way as an explicit limit of 0.
                if ((vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1001 && !cov.IsDeleted)?.CoverageLimitId ?? 0) == 0)
                {
                    // Unlike a quote-scoped failure, this one carries the vehicle's Uuid, or an
                    // empty id when the Uuid is null.
                    Fail($"Vehicle {vehicle.VehicleNumber} must have Bodily Injury coverage to have Property Damage coverage", QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
                }
            }
        }

        return IsValid;
    }
}
