/*
 * Fails each driver that is neither excluded nor deleted and whose metadata marks a failed driver
 * firewall evaluation, with one failure per driver scoped to its Uuid.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class DriverFirewallValidation : PortalValidationRule<Quote>
{
    public DriverFirewallValidation(IValidator<Quote> parent) : base(parent)
    {
    }

    public override string Key => "CF8AAEC8-AAF8-4B85-BB21-34F8BA24A9ED";

    public override string RuleName => "Driver Firewall Rule";

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        if (subject.Drivers.IsNullOrEmpty()) return true;

        foreach (var driver in subject.Drivers.Where(X => !X.IsExcluded && !X.IsDeleted))
        {
            // A missing value becomes an empty string and passes. The match ignores case in the
            // current culture, so "FAIL" and "Fail" both fail, and any other value passes.
            if ((driver.Metadata.Get<string>("Passes Driver Firewall Evaluation") ?? string.Empty).Equals("fail", StringComparison.CurrentCultureIgnoreCase))
            {
                Fail($"Driver {driver.DriverNumber} could not be rated. (dfw)", 
                    QuoteScope.Driver, 
                    driver.Uuid ?? string.Empty, RuleName);
            }
        }

        return base.IsValid;
    }
}
