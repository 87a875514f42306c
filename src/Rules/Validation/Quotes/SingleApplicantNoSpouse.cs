/*
 * Fails a quote where the driver with relationship id 1 is marked single while non-deleted spouse
 * drivers also appear. The single and spouse ids come from the program's catalog and are not fixed
 * numbers. If either id cannot be found, the rule passes.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using System;
using System.Linq;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class SingleApplicantNoSpouse(IValidator<Quoting.Framework.Entities.Quote> parent) : PortalValidationRule<Quoting.Framework.Entities.Quote>(parent)
{
    public override string Key => "D4E5F6A7-B8C9-0D1E-5F6A-7B8C9D0E1F2A";

    public override string RuleName => "Single Applicant No Spouse";

    public override bool ExecuteValidation(Quoting.Framework.Entities.Quote subject, params object[]? additionalParameters)
    {
        // With no drivers, the rule passes.
        if (subject.Drivers.IsNullOrEmpty()) return true;

        // This goes through the Validator property, cast to AbstractPortalValidator, to reach the
        // catalog service. The status code is matched case-insensitively under the current
        // culture, so "Single" also matches. -1 marks not found.
        var singleMaritalStatusId = ((AbstractPortalValidator<Quoting.Framework.Entities.Quote>)Validator).catalogService.GetMaritalStatuses(subject.ProgramId, subject.ProgramVersionId)
            .FirstOrDefault(ms => ms.Code.Equals("single", StringComparison.CurrentCultureIgnoreCase))?.MaritalStatusId ?? -1;

        // The spouse relationship id is found the same way by the code "spouse", with -1 meaning
        // absent.
        var spouseRelationshipId = ((AbstractPortalValidator<Quoting.Framework.Entities.Quote>)Validator).catalogService.GetRelationshipTypes(subject.ProgramId, subject.ProgramVersionId)
            .FirstOrDefault(r => r.Code.Equals("spouse", StringComparison.CurrentCultureIgnoreCase))?.RelationshipTypeId ?? -1;
        
       // Without both catalog entries the check cannot be applied, so the rule passes instead of
       // failing.
       if (singleMaritalStatusId == -1 || spouseRelationshipId == -1) return true;

        // The applicant is the first non-deleted driver whose RelationshipId is the literal 1, not
        // a catalog value.
        var insured = subject.Drivers.FirstOrDefault(d => !d.IsDeleted && d.RelationshipId == 1);
        // A quote with no such driver passes.
        if(insured is null) return true;

        if(insured.MaritalStatusId == singleMaritalStatusId)
        {
            // ToList lets the spouse set be tested and then joined without enumerating the query
            // twice.
            var spouses = subject.Drivers.Where(d => !d.IsDeleted && d.RelationshipId == spouseRelationshipId).ToList();
            if (spouses.Any())
            {
                // Driver numbers are joined with ", ". For example, spouses numbered 2 and 3
                // produce "2, 3" in the message.
                var spouseDriverNumbers = string.Join(", ", spouses.Select(d => d.DriverNumber));
                // One quote-scoped failure lists every spouse together rather than one message per
                // spouse.
                Fail($"Driver {insured.DriverNumber} is marked as Single but there are Spouse drivers on the quote: {spouseDriverNumbers}", QuoteScope.Quote, string.Empty, RuleName);
            }
        }
        // This returns the base IsValid, which reflects the Fail call above when it ran.
        return IsValid;
    }
}
