/*
 * Checks the VIN of each non-deleted vehicle on rated quotes that are not named operator policies.
 * A VIN fails if it is blank, if it is not exactly 17 characters long, or if it contains anything
 * other than ASCII letters and digits. The checks run in that order and the first failure ends the
 * checks for that vehicle, so each vehicle gets at most one vehicle-scoped message.
 */
using System.Linq;
using System.Text.RegularExpressions;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class ValidVIN : PortalValidationRule<Quote>
    {
        public ValidVIN(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "C9D0E1F2-A3B4-5C6D-0E1F-2A3B4C5D6E7F";

        public override string RuleName => "Valid VIN Rule";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            // Unrated quotes, named operator policies and quotes without vehicles all pass without
            // any VIN check.
            if (!subject.IsRated) return true;

            if (subject.NamedOperatorPolicy) return true;

            if (subject.Vehicles.IsNullOrEmpty()) return true;

            foreach (var vehicle in subject.Vehicles.Where(v => !v.IsDeleted))
            {
                // Check if VIN is provided
                if (string.IsNullOrWhiteSpace(vehicle.VIN))
                {
                    Fail($"Vehicle {vehicle.VehicleNumber} does not have a VIN.",
                        QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
                    // Skipping ahead here keeps the length check below from reading Length on a
                    // null VIN.
                    continue;
                }

                // Check if VIN is exactly 17 characters
                if (vehicle.VIN.Length != 17)
                {
                    Fail($"Vehicle {vehicle.VehicleNumber} has an invalid VIN. VIN must be exactly 17 characters. Current length: {vehicle.VIN.Length}",
                        QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
                    // A wrong length is reported with the actual count, for example 16, and the
                    // character check is skipped.
                    continue;
                }

                // Check if VIN contains only alphanumeric characters
                if (!Regex.IsMatch(vehicle.VIN, @"^[a-zA-Z0-9]{17}$"))
                {
                    // Length is already 17 at this point, so the pattern only rejects characters
                    // outside a-z, A-Z and 0-9, such as a hyphen or an accented letter.
                    Fail($"Vehicle {vehicle.VehicleNumber} has an invalid VIN. VIN must contain only alphanumeric characters.",
                        QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
                    continue;
                }
            }

            return IsValid;
        }
    }
}
