/*
 * Fails each non-deleted vehicle that has a non-deleted Uninsured Motorist bodily injury coverage
 * with a selected limit but no non-deleted Bodily Injury coverage with a selected limit. For both
 * coverages, a limit id of 0 means nothing is selected, and only the first non-deleted row of each
 * code on a vehicle is considered. Each failing vehicle gets its own vehicle-scoped failure
 * because the loop never stops early.
 */
using System.Linq;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class UninsuredMotoristRequiresBodilyInjury : PortalValidationRule<Quote>
    {
        public UninsuredMotoristRequiresBodilyInjury(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "DBFAE04D-0432-4536-A94C-DC87A011D545";

        public override string RuleName => "Uninsured Motorist Requires Bodily Injury Coverage";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            // A quote with no vehicles passes outright.
            if (subject.Vehicles.IsNullOrEmpty()) return true;

            foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
            {
                // Check if vehicle has UM (Uninsured Motorist) coverage
                if (!vehicle.Coverages.IsNullOrEmpty())
                {
                    // Coverage code 1004 = UM_BODILY_INJURY
                    var umCoverage = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1004 && !cov.IsDeleted);

                    // If UM coverage exists (has a limit selected)
                    if (umCoverage != null && umCoverage.CoverageLimitId != 0)
                    {
                        // Check if BI (Bodily Injury) coverage exists with a limit
                        // Coverage code 1001 = BI_LIABILITY
                        var biCoverage = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1001 && !cov.IsDeleted);

                        // A missing BI row and a BI row with limit id 0 both become 0 here and
                        // fail the same way.
                        int biLimitId = biCoverage?.CoverageLimitId ?? 0;
                        if (biLimitId == 0)
                        {
                            // The failure is keyed to the vehicle's Uuid, so each offending
                            // vehicle can be reported separately.
                            Fail($"Vehicle {vehicle.VehicleNumber} must have Bodily Injury coverage to have Uninsured Motorist coverage",
                                QuoteScope.Vehicle,
                                vehicle.Uuid ?? string.Empty,
                                RuleName);
                        }
                    }
                }
            }

            return IsValid;
        }
    }
}
