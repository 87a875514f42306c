/*
 * Fails a quote when at least one driver who is neither deleted nor excluded has SR22 requested,
 * yet no non-deleted vehicle carries a non-deleted Bodily Injury coverage with a nonzero limit id.
 * The driver test runs first and ends the rule early when no driver asks for SR22, so vehicles are
 * scanned only when needed, and at most one quote-scoped failure is raised.
 */
using System.Linq;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class SR22RequiesLiability : PortalValidationRule<Quote>
    {
        public SR22RequiesLiability(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "81AD1548-0FE3-4D3E-A340-E82AAD47B137";

        public override string RuleName => "SR22 Requires Liability";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            if (subject.Drivers.IsNullOrEmpty()) return true;

            // Any() stops at the first matching driver, and deleted or excluded drivers with SR22
            // set never trigger the coverage check.
            bool anyDriverRequestsSR22 = subject.Drivers
                .Where(d => !d.IsDeleted && !d.IsExcluded && d.SR22Requested)
                .Any();

            if (!anyDriverRequestsSR22) return IsValid;

            // Check if any vehicle has a liability (Bodily Injury) coverage limit
            // Coverage code 1001 = Bodily Injury (BI_LIABILITY)
            bool hasLiability = false;
            if (!subject.Vehicles.IsNullOrEmpty())
            {
                foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
                {
                    if (!vehicle.Coverages.IsNullOrEmpty())
                    {
                        var biCoverage = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1001 && !cov.IsDeleted);
                        // Only the first non-deleted 1001 row on each vehicle is examined, and a
                        // limit id of 0 on that row counts as no coverage.
                        if (biCoverage != null && biCoverage.CoverageLimitId != 0)
                        {
                            hasLiability = true;
                            // One qualifying vehicle satisfies the whole quote, so the scan stops
                            // here.
                            break;
                        }
                    }
                }
            }

            if (!hasLiability)
            {
                // The failure is keyed to the quote's Uuid, or to an empty string when the quote
                // has none.
                Fail("SR22 filing has been requested but the quote does not have Liability (Bodily Injury) coverage.", QuoteScope.Quote, subject.Uuid ?? string.Empty, RuleName);
            }

            return IsValid;
        }
    }
}
