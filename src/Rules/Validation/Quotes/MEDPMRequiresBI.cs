/*
 * For each non-deleted vehicle that has a non-deleted code-1003 coverage with a limit id other
 * than 0, requires a non-deleted code-1001 coverage with a limit id other than 0. A failure is
 * recorded for each vehicle that breaks this, and the method returns the base rule's IsValid.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    /// <summary>
    /// Ensures that any vehicle that has Medical Payments coverage (not None) also has Bodily Injury coverage (not None).
    /// </summary>
    public class MEDPMRequiresBI(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
    {
        public override string Key => "5D611A4B-0494-4278-B51B-22FA1E0C7308";

        public override string RuleName => "Medical Payments Coverage Requires Bodily Injury Coverage";

        public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
        {
            if (subject.Vehicles.IsNullOrEmpty())
            {
                return true;
            }

            // Deleted vehicles are skipped, as in the other vehicle rules.
            foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
            {
                // A vehicle with no coverages cannot hold a code-1003 coverage, so it is skipped.
                if (vehicle.Coverages.IsNullOrEmpty())
                {
                    continue;
                }

                // A missing code-1003 coverage, or one with limit id 0, leaves nothing to check.
                var medicalPayments = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1003 && !cov.IsDeleted);
                if (medicalPayments is not null && medicalPayments.CoverageLimitId != 0)
                {
                    var bodilyInjury = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1001 && !cov.IsDeleted);
                    // A missing code-1001 coverage counts as limit 0. For example, a vehicle with
                    // a code-1003 limit id of 5 and no code-1001 coverage fails, and so does one
                    // whose code-1001 coverage has limit id 0.
                    if ((bodilyInjury?.CoverageLimitId ?? 0) == 0)
                    {
                        var message = $"Vehicle {vehicle.VehicleNumber} must have Bodily Injury coverage to have Medical Payments coverage";
                        Fail(message, QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
                    }
                }
            }

            return IsValid;
        }
    }
}
