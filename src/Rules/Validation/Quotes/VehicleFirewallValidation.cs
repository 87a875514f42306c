using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;




//<summary>
// Validates that vehicles failing the vehicle firewall evaluation are not rated.
// Applies to: Quote Vehicle Level
//</summary>
public class VehicleFirewallValidation(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "1DA4066C-87E1-4363-84E0-8365F6B4598A";

    public override string RuleName => "Vehicle Firewall Rule";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // A null vehicle list passes.
        if (subject.Vehicles == null) return true;

        foreach (Vehicle vehicle in subject.Vehicles.Where(X => !X.IsDeleted))
        {
            // A missing metadata value becomes an empty string and passes. Only a value equal to
            // "fail", ignoring case, blocks rating.
            if ((vehicle.Metadata.Get<string>("Passes Vehicle Firewall Evaluation") ?? string.Empty).Equals("fail", StringComparison.CurrentCultureIgnoreCase))
            {
                Fail($"Vehicle {vehicle.VehicleNumber} could not be rated. (vfw)", QuoteScope.Vehicle, vehicle.Uuid ?? string.Empty, RuleName);
            }
        }

        return base.IsValid;
    }
}
