using CysaRio.Acord;
using CysaRio.Quoting.Framework.Entities;
using CysaRio.Quoting.Framework.Services;
using Coverage = CysaRio.Quoting.Framework.Entities.Coverage;

namespace CysaRio.AgencyPortal.Logic.Processors.Bridging
{
    /// <summary>
    /// Converts an ACORD personal auto request for program 1; codes in the request are looked up
    /// in the program's catalogs, ignoring case.
    /// </summary>
    public class AcordToQuoteConverter : AbstractAcordToQuoteConverter
    {
        public AcordToQuoteConverter(ACORD acord, CatalogService catalog) : base(acord, catalog)
        {
        }

        /// <summary>
        /// Each AccidentViolation goes to the driver whose request id its DriverRef names. One
        /// with no such driver, no incident date or a code missing from the violation list is
        /// skipped.
        /// </summary>
        protected override void LoadViolations()
        {
            var violationList = catalogService.GetViolationList(Quote.ProgramId, Quote.ProgramVersionId);

            foreach (var node in Acord.InsuranceSvcRq?.PersAutoPolicyQuoteInqRq?.PersAutoLineBusiness?.AccidentViolation ?? new List<AccidentViolation>())
            {
                Driver driver = Quote.Drivers.FirstOrDefault(X => X.Metadata?.Get<string>("RaterId") == node.DriverRef);
                var item = violationList.FirstOrDefault(X => X.Code.Equals(node.AccidentViolationCd ?? "", StringComparison.CurrentCultureIgnoreCase)
                    || String.Equals(X.StateCode, node.AccidentViolationCd, StringComparison.CurrentCultureIgnoreCase));
                if (driver == null || item == null || !DateTime.TryParse(node.AccidentViolationDt, out DateTime incidentDate))
                    continue;

                driver.Violations.Add(new Violation
                {
                    Uuid = Guid.NewGuid().ToString(),
                    ViolationNumber = driver.Violations.Count + 1,
                    ViolationListId = item.ViolationListId,
                    SeverityId = item.Severity,
                    Points = item.DMVPoints,
                    IncidentDate = incidentDate,
                    ConvictionDate = DateTime.TryParse(node.ConvictionDt, out DateTime convictionDate) ? convictionDate : null
                });
            }
        }

        /// <summary>
        /// The coverage whose catalog code is the node's CoverageCd, with the catalog limit of that
        /// coverage that has the node's per person, per accident and deductible figures (0 when none matches);
        /// null for a code the catalog lacks.
        /// </summary>
        protected override Coverage BuildCoverage(CysaRio.Acord.Coverage coverageNode)
        {
            var coverageCode = catalogService.GetCoverageCodes(Quote.ProgramId, Quote.ProgramVersionId)
                .FirstOrDefault(X => X.Code.Equals(coverageNode.CoverageCd ?? "", StringComparison.CurrentCultureIgnoreCase));
            if (coverageCode == null)
                return null;

            int Figure(string text) => int.TryParse(text, out int value) ? value : 0;
            int perPerson = Figure(coverageNode.Limit?.FirstOrDefault(X => X.LimitAppliesToCd == "PerPerson")?.FormatInteger);
            int perAccident = Figure(coverageNode.Limit?.FirstOrDefault(X => X.LimitAppliesToCd == "PerAcc")?.FormatInteger);
            int deductible = Figure(coverageNode.Deductible?.FormatInteger);

            return new Coverage
            {
                CoverageCodeId = coverageCode.CoverageCodeId,
                CoverageLimitId = catalogService.GetCoverageLimits(Quote.ProgramId, Quote.ProgramVersionId)
                    .FirstOrDefault(X => X.CoverageCodeId == coverageCode.CoverageCodeId && X.PerPerson == perPerson && X.PerAccident == perAccident && X.Deductible == deductible)?.CoverageLimitId ?? 0
            };
        }

        /// <summary>
        /// The catalog body type whose code is the request's, or 0.
        /// </summary>
        protected override int MapBodyTypeId(string vehBodyTypeCd)
        {
            return catalogService.GetBodyTypes(Quote.ProgramId, Quote.ProgramVersionId)
                .FirstOrDefault(X => X.Code.Equals(vehBodyTypeCd ?? "", StringComparison.CurrentCultureIgnoreCase))?.BodyTypeId ?? 0;
        }
    }
}
