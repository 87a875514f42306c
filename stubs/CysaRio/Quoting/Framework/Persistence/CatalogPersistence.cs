// Stand-in for the maker's CysaRio.Quoting.Framework library: caches the rating catalogs per program and version.
using System.Data;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Quoting.Framework.Catalogs;
using CysaRio.Quoting.Framework.Providers;

namespace CysaRio.Quoting.Framework.Persistence
{
    /// <summary>
    /// Every catalog is cached in region "CatalogPersistence"; payment plans under
    /// PaymentPlanList_p{programId}_pv{programVersionId}. Lists are empty, never null.
    /// </summary>
    public class CatalogPersistence : AbstractPersistence
    {
        private readonly CatalogProvider provider;

        public CatalogPersistence(ICacheProvider cache, CatalogProvider provider) : base(cache)
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "CatalogPersistence";

        public List<PaymentPlanListItem> GetPaymentPlans(int programId, int programVersionId) => Load<PaymentPlanListItem>("PaymentPlanList", "PaymentPlans", programId, programVersionId);
        public List<LicenseStatusType> GetLicenseStatuses(int programId, int programVersionId) => Load<LicenseStatusType>("LicenseStatuses", "LicenseStatuses", programId, programVersionId);
        public List<ViolationListItem> GetViolationList(int programId, int programVersionId) => Load<ViolationListItem>("ViolationList", "ViolationList", programId, programVersionId);
        public List<CoverageLimit> GetCoverageLimits(int programId, int programVersionId) => Load<CoverageLimit>("CoverageLimits", "CoverageLimits", programId, programVersionId);
        public List<CoverageCode> GetCoverageCodes(int programId, int programVersionId) => Load<CoverageCode>("CoverageCodes", "CoverageCodes", programId, programVersionId);
        public List<LocationType> GetLocationTypes(int programId, int programVersionId) => Load<LocationType>("LocationTypes", "LocationTypes", programId, programVersionId);
        public List<RelationshipType> GetRelationshipTypes(int programId, int programVersionId) => Load<RelationshipType>("RelationshipTypes", "RelationshipTypes", programId, programVersionId);
        public List<MaritalStatus> GetMaritalStatuses(int programId, int programVersionId) => Load<MaritalStatus>("MaritalStatuses", "MaritalStatuses", programId, programVersionId);
        public List<AdditionalInterestType> GetAdditionalInterestTypes(int programId, int programVersionId) => Load<AdditionalInterestType>("AdditionalInterestTypes", "AdditionalInterestTypes", programId, programVersionId);
        public List<RestraintType> GetRestraintTypes(int programId, int programVersionId) => Load<RestraintType>("RestraintTypes", "RestraintTypes", programId, programVersionId);
        public List<PrimaryUseType> GetPrimaryUseTypes(int programId, int programVersionId) => Load<PrimaryUseType>("PrimaryUseTypes", "PrimaryUseTypes", programId, programVersionId);
        public List<PerformanceType> GetPerformanceTypes(int programId, int programVersionId) => Load<PerformanceType>("PerformanceTypes", "PerformanceTypes", programId, programVersionId);
        public List<UnderwritingQuestionListItem> GetUnderwritingQuestionList(int programId, int programVersionId) => Load<UnderwritingQuestionListItem>("UnderwritingQuestionList", "UnderwritingQuestionList", programId, programVersionId);
        public List<BodyType> GetBodyTypes(int programId, int programVersionId) => Load<BodyType>("BodyTypes", "BodyTypes", programId, programVersionId);
        public List<ProgramVersion> GetProgramVersions(int programId) => Load<ProgramVersion>("ProgramVersions", "ProgramVersions", programId, null);
        public List<Program> GetPrograms() => Load<Program>("Programs", "Programs", null, null);

        private List<T> Load<T>(string keyName, string catalog, int? programId, int? programVersionId) where T : new()
        {
            string key = keyName + (programId.HasValue ? $"_p{programId}" : "") + (programVersionId.HasValue ? $"_pv{programVersionId}" : "");
            var list = FromCache<List<T>>(key);
            if (list != null) return list;

            list = provider.SelectCatalog(catalog, programId, programVersionId).AsEnumerable().Select(Build<T>).ToList();
            ToCache(key, list);
            return list;
        }

        /// <summary>
        /// Fills each settable property from the column of the same name; missing or null columns
        /// leave the default.
        /// </summary>
        private static T Build<T>(DataRow row) where T : new()
        {
            var item = new T();
            foreach (var property in typeof(T).GetProperties().Where(X => X.CanWrite))
            {
                if (row.IsNullOrMissing(property.Name)) continue;
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                object value = row[property.Name];
                property.SetValue(item, type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type));
            }
            return item;
        }
    }
}
