// Stand-in for the maker's CysaRio.Quoting.Framework library: the rating catalogs of each program and version.
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Persistence;

namespace CysaRio.Quoting.Framework.Services
{
    /// <summary>
    /// Every list is empty, never null, when the catalog holds nothing.
    /// </summary>
    public class CatalogService
    {
        private readonly CatalogPersistence persistence;

        public CatalogService(CatalogPersistence persistence)
        {
            this.persistence = persistence;
        }

        public List<PaymentPlanListItem> GetPaymentPlans(int programId, int programVersionId) => persistence.GetPaymentPlans(programId, programVersionId);
        public List<LicenseStatusType> GetLicenseStatuses(int programId, int programVersionId) => persistence.GetLicenseStatuses(programId, programVersionId);
        public List<ViolationListItem> GetViolationList(int programId, int programVersionId) => persistence.GetViolationList(programId, programVersionId);
        public List<CoverageLimit> GetCoverageLimits(int programId, int programVersionId) => persistence.GetCoverageLimits(programId, programVersionId);
        public List<CoverageCode> GetCoverageCodes(int programId, int programVersionId) => persistence.GetCoverageCodes(programId, programVersionId);
        public List<LocationType> GetLocationTypes(int programId, int programVersionId) => persistence.GetLocationTypes(programId, programVersionId);
        public List<RelationshipType> GetRelationshipTypes(int programId, int programVersionId) => persistence.GetRelationshipTypes(programId, programVersionId);
        public List<MaritalStatus> GetMaritalStatuses(int programId, int programVersionId) => persistence.GetMaritalStatuses(programId, programVersionId);
        public List<AdditionalInterestType> GetAdditionalInterestTypes(int programId, int programVersionId) => persistence.GetAdditionalInterestTypes(programId, programVersionId);
        public List<RestraintType> GetRestraintTypes(int programId, int programVersionId) => persistence.GetRestraintTypes(programId, programVersionId);
        public List<PrimaryUseType> GetPrimaryUseTypes(int programId, int programVersionId) => persistence.GetPrimaryUseTypes(programId, programVersionId);
        public List<PerformanceType> GetPerformanceTypes(int programId, int programVersionId) => persistence.GetPerformanceTypes(programId, programVersionId);
        public List<UnderwritingQuestionListItem> GetUnderwritingQuestionList(int programId, int programVersionId) => persistence.GetUnderwritingQuestionList(programId, programVersionId);
        public List<BodyType> GetBodyTypes(int programId, int programVersionId) => persistence.GetBodyTypes(programId, programVersionId);
        public List<ProgramVersion> GetProgramVersions(int programId) => persistence.GetProgramVersions(programId);
        public List<Program> GetPrograms() => persistence.GetPrograms();
    }
}
