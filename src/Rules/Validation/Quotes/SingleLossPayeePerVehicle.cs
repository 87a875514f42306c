/*
 * Reports every vehicle that has more than one non-deleted additional interest, grouping those
 * interests by VehicleId and raising one quote-scoped failure per offending vehicle. Interests
 * with a VehicleId of 0 or less are not tied to a vehicle and are ignored.
 */
using System.Linq;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class SingleLossPayeePerVehicle : PortalValidationRule<Quote>
    {
        public SingleLossPayeePerVehicle(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "E5F6A7B8-C9D0-1E2F-6A7B-8C9D0E1F2A3B";

        public override string RuleName => "Single Loss Payee Per Vehicle";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            if (subject.AdditionalInterests.IsNullOrEmpty()) return true;
            if (subject.Vehicles.IsNullOrEmpty()) return true;

            // For example, three interests on VehicleId 7 and one on VehicleId 9 give a single
            // group with key 7 and count 3.
            var lossPayeesPerVehicle = subject.AdditionalInterests
                .Where(ai => !ai.IsDeleted && ai.VehicleId > 0)
                .GroupBy(ai => ai.VehicleId)
                .Where(g => g.Count() > 1)
                .ToList();

            foreach (var group in lossPayeesPerVehicle)
            {
                var vehicle = subject.Vehicles.FirstOrDefault(v => v.VehicleId == group.Key);
                // If no vehicle in the quote has that id, the message shows the raw VehicleId
                // instead of a vehicle number.
                var vehicleDesc = vehicle?.VehicleNumber.ToString() ?? group.Key.ToString();
                Fail($"Vehicle {vehicleDesc} cannot have more than one Loss Payee. Currently has {group.Count()} Loss Payees.",
                    QuoteScope.Quote,
                    string.Empty, RuleName);
            }

            return IsValid;
        }
    }
}
