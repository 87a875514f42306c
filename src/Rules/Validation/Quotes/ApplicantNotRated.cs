/*
 * Requires the applicant, taken as the first non-deleted driver with RelationshipId 1, to be
 * present and not excluded. At most one failure is recorded per run, because each check returns
 * straight from Fail.
 */
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes;

public class ApplicantNotRated : PortalValidationRule<Quote>
{
    public ApplicantNotRated(IValidator<Quote> parent) : base(parent)
    {
    }

    public override string Key => "E9F0A1B2-C3D4-5E6F-0A1B-2C3D4E5F6A7B";

    public override string RuleName => "Applicant not Rated Rule";

    public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
    {
        // A quote with no drivers passes, so this rule applies only once drivers exist.
        if (subject.Drivers.IsNullOrEmpty()) return true;

        var applicant = subject.Drivers
            .FirstOrDefault(d => !d.IsDeleted && d.RelationshipId == 1);

        // Deleted drivers are skipped, so a quote whose only RelationshipId 1 driver is deleted
        // fails here, scoped to the whole quote.
        if (applicant == null)
        {
            return Fail("The primary applicant must be included as a driver on the quote.",
                QuoteScope.Quote, string.Empty, RuleName);
        }

        if (applicant.IsExcluded)
        {
            return Fail(
                $"The primary applicant (Driver {applicant.DriverNumber}) cannot be an excluded driver.",
                QuoteScope.Driver, applicant.Uuid ?? string.Empty, RuleName);
        }

        return base.IsValid;
    }
}
