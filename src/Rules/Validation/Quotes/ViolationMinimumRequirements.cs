/*
 * Checks that each non-deleted violation of a non-deleted, non-excluded driver has an incident
 * date and a nonzero violation list id. It raises one violation-scoped failure per missing field,
 * and the result comes from the base class's IsValid.
 */
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

//<summary>
// Validates that all violations on the quote meet the minimum requirements for rating.
// Applies to: Quote Violation Level
//</summary>
public class ViolationMinimumRequirements(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "012A28BA-EF55-4443-AB36-23C1F8E8A13D";

    public override string RuleName => "Violation Minimum Requirements";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // A null or empty driver list passes, and drivers whose violation list is null or empty
        // are skipped below.
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        foreach (Driver driver in subject.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded))
        {
            if (!driver.Violations.IsNullOrEmpty())
            {
                foreach (Violation violation in driver.Violations.Where(X => !X.IsDeleted))
                {
                    string errorMessage = $"Violation {violation.ViolationNumber} fails to meet the minimum requirements";

                    // An incident date left at DateTime.MinValue counts as missing. A violation
                    // missing both fields gets two identical failures.
                    if (violation.IncidentDate == DateTime.MinValue)
                    {
                        Fail(errorMessage, QuoteScope.Violation, violation.Uuid ?? string.Empty, RuleName);
                    }

                    if (violation.ViolationListId == 0)
                    {
                        Fail(errorMessage, QuoteScope.Violation, violation.Uuid ?? string.Empty, RuleName);
                    }
                }
            }
        }

        return base.IsValid;
    }
}
