using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

/// <summary>
/// Ensures that if the applicant driver is married,
/// there must be a spouse driver on the quote.
/// </summary>
public class MarriedApplicantRequiresSpouse(IValidator<Quote> parent) : PortalValidationRule<Quote>(parent)
{
    public override string Key => "C3D4E5F6-A7B8-9C0D-4E5F-6A7B8C9D0E1F";

    public override string RuleName => "Married Applicant Requires Spouse";

    public override bool ExecuteValidation(Quote subject, params object[] additionalParameters)
    {
        if (subject.Drivers.IsNullOrEmpty())
        {
            return true;
        }

        // Catalogs() may return null. -1 means the value is missing from this program version's
        // catalog. Codes match regardless of case.
        var marriedStatusId = Catalogs()?.GetMaritalStatuses(subject.ProgramId, subject.ProgramVersionId)
            ?.FirstOrDefault(ms => ms.Code.Equals("married", StringComparison.CurrentCultureIgnoreCase))?.MaritalStatusId ?? -1;
        
        var spouseRelationshipId = Catalogs()?.GetRelationshipTypes(subject.ProgramId, subject.ProgramVersionId)
            ?.FirstOrDefault(r => r.Code.Equals("spouse", StringComparison.CurrentCultureIgnoreCase))?.RelationshipTypeId ?? -1;

        if (marriedStatusId == -1 || spouseRelationshipId == -1)
        {
            // If either catalog value is not found, skip validation
            return true;
        }
        
        // Find the applicant driver
        var applicantDriver = subject.Drivers
            .FirstOrDefault(d => !d.IsDeleted && d.RelationshipId == 1);

        // The applicant is the first non-deleted driver with relationship id 1. If there is none,
        // the rule passes, and no other driver's marital status is checked.
        if (applicantDriver is null)
        {
            return true;
        }

        // Check if applicant is married
        if (applicantDriver.MaritalStatusId == marriedStatusId)
        {
            // Check if there's a spouse driver
            var hasSpouse = subject.Drivers.Any(d => !d.IsDeleted && d.RelationshipId == spouseRelationshipId && d.Uuid != applicantDriver.Uuid);
            // The spouse must be a different non-deleted driver. The Uuid comparison keeps the
            // applicant from counting as their own spouse.
            if (!hasSpouse)
            {
                Fail($"Driver {applicantDriver.DriverNumber} is marked as Married but there is no Spouse driver on the quote.", QuoteScope.Driver, applicantDriver.Uuid ?? string.Empty, RuleName);
            }
        }

        return IsValid;
    }
}
