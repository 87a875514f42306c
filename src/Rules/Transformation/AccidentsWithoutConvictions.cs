using CysaRio.AgencyPortal.Logic.Transformers.Interfaces;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Rules;
using CysaRio.Quoting.Framework.Entities;

namespace CysaRio.AgencyPortal.Logic.Rules.Transformation;

//<summary>
// Cleanup
// Accidents without a conviction date get the incident date as conviction date;
// other violations without a conviction date are removed.
//</summary>
public class AccidentsWithoutConvictions(ITransformer<Quote> parent) : AbstractTransformationRule<Quote>(parent)
{
    public override Quote Transform(Quote source, params object[] additionalParameters)
    {
        // The quote is returned unchanged when there are no drivers.
        if (source is null || source.Drivers.IsNullOrEmpty())
        {
            return source!; // null handling done outside of this rule.
        }

        // Get all accident item ids...
        int[] accidentViolationItemIds = ((AbstractRateTransformer)Transformer).CatalogService
            .GetViolationList(source.ProgramId, source.ProgramVersionId)
            .Where(violation => violation.IsAccident)
            .Select(violation => violation.ViolationListId)
            .ToArray();

        // ToList makes a copy, so setting IsDeleted inside the loop does not change the sequence
        // being looped over.
        source.Drivers
            .Where(driver => !driver.IsDeleted && !driver.IsExcluded)
            .ToList()
            .ForEach(driver =>
            {
                if (!driver.Violations.IsNullOrEmpty())
                {
                    driver.Violations
                    .Where(violation => !violation.IsDeleted)
                    .ToList()
                    .ForEach(violation =>
                    {
                        // Null and MinValue both count as no conviction date.
                        if (violation.ConvictionDate == null || violation.ConvictionDate == DateTime.MinValue)
                        {
                            // Accident ids come from the program and version catalog, so the same
                            // violation type may be handled differently under another program
                            // version.
                            if (violation.ViolationListId.In(accidentViolationItemIds)) // but is an accident...
                            {
                                // Set the conviction date to the incident date.
                                violation.ConvictionDate = violation.IncidentDate;
                            }
                            else
                            {
                                // This is a soft delete. Deleted violations are skipped by the
                                // validation rules above, so they are not checked afterwards.
                                violation.IsDeleted = true; // Remove the violation if it has no conviction date.
                            }
                        }
                    });
                }
            });

        return source;
    }
}
