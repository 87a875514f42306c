/*
 * Fails each non-deleted vehicle that carries both a non-deleted UMPD coverage and a non-deleted
 * CDW coverage, each with a nonzero limit id. Vehicles are checked independently, so several
 * vehicles can each raise a vehicle-scoped failure, and a vehicle with no coverages is skipped.
 */
using System.Linq;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class UMPDAndCDWExclusivity : PortalValidationRule<Quote>
    {
        public UMPDAndCDWExclusivity(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "7F8E9D6C-5A4B-3C2D-1E0F-9A8B7C6D5E4F";

        public override string RuleName => "UMPD and CDW Exclusivity Rule";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            if (subject.Vehicles.IsNullOrEmpty()) return true;

            foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
            {
                if (!vehicle.Coverages.IsNullOrEmpty())
                {
                    // Coverage code 1005 = Uninsured Motorist Property Damage (UMPD)
                    var umpdCoverage = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1005 && !cov.IsDeleted);
                    // Coverage code 1008 = Collision Deductible Waiver (CDW)
                    var cdwCoverage = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1008 && !cov.IsDeleted);

                    // A coverage row whose CoverageLimitId is 0 is treated as not selected, so
                    // having the row alone does not count.
                    bool hasUMPD = umpdCoverage != null && umpdCoverage.CoverageLimitId != 0;
                    bool hasCDW = cdwCoverage != null && cdwCoverage.CoverageLimitId != 0;

                    // Either coverage on its own passes; for example, a UMPD limit id of 5 with a
                    // CDW limit id of 0 is allowed.
                    if (hasUMPD && hasCDW)
                    {
                        // The failure is keyed to the vehicle's Uuid, or to an empty string when
                        // the vehicle has none.
                        Fail($"Vehicle {vehicle.VehicleNumber} cannot have both Uninsured Motorist Property Damage and Collision Deductible Waiver coverage at the same time.",
                            QuoteScope.Vehicle,
                            vehicle.Uuid ?? string.Empty, RuleName);
                    }
                }
            }

            return IsValid;
        }
    }
}
