using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Enums;
using CysaRio.Quoting.Framework.Services;

namespace CysaRio.AgencyPortal.Logic.Processors.Transformer
{
    /// <summary>
    /// Program 1's driver history: of the violations on one incident date only the most severe
    /// accident counts, and it carries its catalog DMV points.
    /// </summary>
    public class ProgramDriverHistoryEvaluator : DriverHistoryEvaluator
    {
        private int programVersionId;

        public ProgramDriverHistoryEvaluator(CatalogService lookupService) : base(lookupService)
        {
        }

        public override int ProgramId => 1;

        /// <summary>
        /// The version of the last effective date evaluated; 0 before the first evaluation.
        /// </summary>
        public override int ProgramVersionId => programVersionId;

        /// <summary>
        /// An at-fault bodily injury accident ranks above one with property damage only; other
        /// severities are not ranked, so FilterList drops them.
        /// </summary>
        public override void Initialize()
        {
            hierarchy[ViolationSeverity.PointValue5] = 2;
            hierarchy[ViolationSeverity.PointValue5_NotInSB614] = 1;
        }

        /// <summary>
        /// Gives each non-deleted violation that FilterList keeps the catalog's DMV points for the
        /// version in force on the effective date; the points of the others are left as they are.
        /// </summary>
        public override void Evaluate(Driver driver, DateTime effectiveDate)
        {
            programVersionId = ProgramVersionSelector.GetProgramVersionId(ProgramId, effectiveDate, lookupService);
            var violationList = lookupService.GetViolationList(ProgramId, ProgramVersionId);

            foreach (Violation violation in FilterList(driver.Violations.Where(X => !X.IsDeleted).ToList(), effectiveDate))
            {
                violation.Points = violationList.First(X => X.ViolationListId == violation.ViolationListId).DMVPoints;
            }
        }
    }
}
