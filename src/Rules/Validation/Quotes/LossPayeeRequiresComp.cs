/*
 * For each non-deleted additional interest, finds the matching non-deleted vehicle and fails that
 * vehicle if its coverage with code 1006 has limit id 0. The method returns the base rule's
 * IsValid.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    /// <summary>
    /// Ensures that any vehicle that has a Loss Payee does not have its Comp coverage set to None.
    /// </summary>
    public class LossPayeeRequiresComp(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
    {
        public override string Key => "B5C6D7E8-F9A0-4B1C-9D8E-7F6A5B4C3D2E";

        public override string RuleName => "Loss Payee requires Comp";

        public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
        {            
            if (subject.Vehicles.IsNullOrEmpty())
            {
                return true;
            }

            if (subject.AdditionalInterests.IsNullOrEmpty())
            {
                return true;
            }

            // Every non-deleted additional interest is treated as a loss payee. If two interests
            // point at one vehicle, that vehicle can fail twice.
            foreach (var lossPayee in subject.AdditionalInterests.Where(ai => !ai.IsDeleted))
            {
                var vehicleId = lossPayee.VehicleId;
                // An interest whose VehicleId matches no non-deleted vehicle is skipped.
                var vehicle = subject.Vehicles.FirstOrDefault(v => v.VehicleId == vehicleId && !v.IsDeleted);
                if (vehicle == null)
                {
                    continue;
                }

                var compCoverage = vehicle.Coverages.FirstOrDefault(cov => cov.CoverageCodeId == 1006);
                // Only the first coverage with code 1006 is checked, whether or not it is deleted.
                // If that coverage is absent, the result is null, null == 0 is false, and no
                // failure is recorded.
                if (compCoverage?.CoverageLimitId == 0)
                {
                    Fail($"Vehicle {vehicle.VehicleNumber} must have Comprehensive coverage when a Loss Payee is present", QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);                    
                }
            }

            return IsValid;
        }
    }
}
