/*
 * Flags each driver who is neither deleted nor excluded and whose marital status is the catalog's
 * "single" entry while their relationship is the catalog's "spouse" entry. Both ids are looked up
 * for the quote's program and program version through the catalog service on the parent validator,
 * and codes are matched ignoring case under the current culture. If either code is absent from its
 * catalog, the rule passes without checking any driver.
 */
using System.Linq;
using CysaRio.AgencyPortal.Logic.Validators;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;

namespace CysaRio.AgencyPortal.Logic.Rules.Validation.Quotes
{
    public class SingleSpouseConflict : PortalValidationRule<Quote>
    {
        public SingleSpouseConflict(IValidator<Quote> parent) : base(parent) { }

        public override string Key => "B2C3D4E5-F6A7-8B9C-3D4E-5F6A7B8C9D0E";

        public override string RuleName => "Single Spouse Conflict";

        public override bool ExecuteValidation(Quote subject, object[] additionalParameters)
        {
            if (subject.Drivers.IsNullOrEmpty()) return true;

            // The cast requires the parent validator to be an AbstractPortalValidator<Quote>; any
            // other validator type makes it throw InvalidCastException.
            var maritalStatuses = ((AbstractPortalValidator<Quote>)Validator).catalogService.GetMaritalStatuses(subject.ProgramId, subject.ProgramVersionId);
            var single = maritalStatuses.FirstOrDefault(ms => ms.Code.Equals("single", System.StringComparison.CurrentCultureIgnoreCase));
            // -1 marks a catalog entry that was not found and is tested below.
            int singleId = single?.MaritalStatusId ?? -1;

            var relationshipTypes = ((AbstractPortalValidator<Quote>)Validator).catalogService.GetRelationshipTypes(subject.ProgramId, subject.ProgramVersionId);
            var spouse = relationshipTypes.FirstOrDefault(r => r.Code.Equals("spouse", System.StringComparison.CurrentCultureIgnoreCase));
            int spouseId = spouse?.RelationshipTypeId ?? -1;

            if (singleId == -1 || spouseId == -1) return true;

            foreach (var driver in subject.Drivers.Where(d => !d.IsDeleted && !d.IsExcluded))
            {
                // Both ids must match on the same driver, and each such driver gets its own
                // failure keyed to that driver's Uuid.
                if (driver.MaritalStatusId == singleId && driver.RelationshipId == spouseId)
                {
                    Fail($"Driver {driver.DriverNumber} cannot be marked as Single with a relationship of Spouse.",
                        QuoteScope.Driver, driver.Uuid ?? string.Empty, RuleName);
                }
            }

            return IsValid;
        }
    }
}
