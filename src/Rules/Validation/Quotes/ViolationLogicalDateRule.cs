/*
 * Flags each non-deleted violation of a non-deleted, non-excluded driver whose conviction date
 * falls on an earlier calendar day than its incident date. Violations with no conviction date are
 * skipped. Failures are scoped to the violation's Uuid, and the result comes from the base class's
 * IsValid.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

//<summary>
// Validates violations for logical date entry.
// Applies to: Quote Violation Level
//</summary>
public class ViolationLogicalDateRule(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "1A41825C-69C8-4C24-B7D9-3CEED471CB0A";

    public override string RuleName => "Violation Logical Date Rule";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        // Only a null driver list exits early; an empty one runs the loop zero times.
        if (subject.Drivers is null)
        {
            return true;
        }

        List<Quoting.Framework.Catalogs.ViolationListItem> violations = ((QuoteValidator)parent).catalogService.GetViolationList(subject.ProgramId, subject.ProgramVersionId);

        foreach (Driver driver in subject.Drivers.Where(X => !X.IsDeleted && !X.IsExcluded))
        {
            if (!driver.Violations.IsNullOrEmpty())
            {
                foreach (Violation violation in driver.Violations.Where(X => !X.IsDeleted))
                {
                    string errorMessage = $"Violation {violation.ViolationNumber} conviction date is invalid or before the incident date.";

                    // A DateTime.MinValue conviction date still has a value, so it is compared and
                    // fails against any later incident date.
                    if (violation.ConvictionDate.HasValue)
                    {
                        // Comparing DateOnly values drops the time of day, so a conviction at
                        // 08:00 and an incident at 17:00 on the same day pass, while a conviction
                        // one day earlier fails.
                        DateOnly violationDate = DateOnly.FromDateTime(violation.ConvictionDate.Value);
                        DateOnly incidentDate = DateOnly.FromDateTime(violation.IncidentDate);

                        if (violationDate < incidentDate)
                        {
                            Fail(errorMessage, QuoteScope.Violation, violation.Uuid ?? string.Empty, RuleName);
                        }
                    }
                }
            }
        }

        return base.IsValid;
    }
}
