/*
 * For each non-deleted vehicle, a code 1006 entry (held as comprehensive) with a nonzero limit
 * requires a code 1007 entry (held as collision) with a nonzero limit. A vehicle lacking it
 * records one failure scoped to its Uuid.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class ComprehensiveRequiresCollision : PortalValidationRule<Quote>
{
    public ComprehensiveRequiresCollision(IValidator<Quote> parent) : base(parent)
    {
    }

    public override string Key => "A3B4C5D6-E7F8-4A9B-8C7D-6E5F4A3B2C1D";

    public override string RuleName => "Comprehensive Requires Collision";

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        if (subject.Vehicles.IsNullOrEmpty()) return true;

        foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
        {
            if (vehicle.Coverages.IsNullOrEmpty()) continue;

            // Only the first entry with each code is used, and deleted coverages are left out.
            var comprehensive = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1006 && !cov.IsDeleted);
            // A limit id of 0 counts as not carried, so a vehicle whose comprehensive limit is 0
            // is not checked for collision at all.
            if (comprehensive == null || comprehensive.CoverageLimitId == 0) continue;

            var collision = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1007 && !cov.IsDeleted);
            // Example: comprehensive at limit 3 fails when there is no collision entry, when
            // collision is at limit 0, or when the only collision entry is deleted.
            if (collision == null || collision.CoverageLimitId == 0)
            {
                Fail($"Vehicle {vehicle.VehicleNumber} must have Collision coverage to have Comprehensive coverage",
                    QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
            }
        }

        return base.IsValid;
    }
}
