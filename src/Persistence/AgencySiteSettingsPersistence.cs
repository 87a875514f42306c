/*
 * Reads and writes an agency's portal settings and its per-program settings through
 * AgencySiteSettingsProvider, mapping DataTable rows into entities with strict column conversions.
 * A cache is handed to the base class and a region is named, but no method here reads or writes
 * the cache, so every call reaches the provider. Settings lookups return null when no row comes
 * back, while program-setting lookups return an empty list.
 */
using System.Collections.Generic;
using System.Data;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class AgencySiteSettingsPersistence : AbstractPersistence
    {
        /// <summary>
        /// Protected, so derived classes reach the same provider instance.
        /// </summary>
        protected readonly AgencySiteSettingsProvider provider;

        public AgencySiteSettingsPersistence(ICacheProvider cache, AgencySiteSettingsProvider provider) : base(cache)
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "AgencySettingsPersistence";

        public AgencyPortalSettings GetSettingsByAgencyId(int agencyId)
        {
            var dt = provider.GetSettingsByAgencyId(agencyId);
            // Only the first row is mapped; any further rows are ignored, and no rows gives null.
            if (dt.Rows.Count == 0) return null;
            return MapToAgencyPortalSettings(dt.Rows[0]);
        }

        public AgencyPortalSettings GetSettingsByAgencyCode(string agencyCode)
        {
            var dt = provider.GetSettingsByAgencyCode(agencyCode);
            if (dt.Rows.Count == 0) return null;
            return MapToAgencyPortalSettings(dt.Rows[0]);
        }

        /// <summary>
        /// A null AgencyCode is sent as an empty string; the int returned is whatever the
        /// provider's insert returns.
        /// </summary>
        public int InsertSettings(AgencyPortalSettings settings)
        {
            return provider.InsertSettings(
                settings.AgencyId, settings.AgencyCode ?? string.Empty,
                settings.MaskMvrClueResults,
                settings.AgentsCanAutoLoginBridgeAttempts,
                settings.AgentsCanTakeOverQuotesFromRelatedOffices,
                settings.AgentsCanTakeOverQuotesFromRelatedFranchises,
                settings.AgentsCanManagePoliciesFromRelatedOffices,
                settings.AgentsCanManagePoliciesFromRelatedFranchises,
                settings.AgentsCanOverrideAddressVerification,
                settings.AgentsCanOverrideVinVerification);
        }

        /// <summary>
        /// The row is chosen by AgencySiteSettingsId alone, and AgencyId and AgencyCode are not
        /// sent, so this call cannot move settings to another agency. A zero or unset id reaches
        /// the provider as is.
        /// </summary>
        public void UpdateSettings(AgencyPortalSettings settings)
        {
            provider.UpdateSettings(
                settings.AgencySiteSettingsId,
                settings.MaskMvrClueResults,
                settings.AgentsCanAutoLoginBridgeAttempts,
                settings.AgentsCanTakeOverQuotesFromRelatedOffices,
                settings.AgentsCanTakeOverQuotesFromRelatedFranchises,
                settings.AgentsCanManagePoliciesFromRelatedOffices,
                settings.AgentsCanManagePoliciesFromRelatedFranchises,
                settings.AgentsCanOverrideAddressVerification,
                settings.AgentsCanOverrideVinVerification);
        }

        public List<AgencyProgramSettings> GetProgramSettingsByAgencyId(int agencyId)
        {
            var dt = provider.GetProgramSettingsByAgencyId(agencyId);
            // An agency with no program rows gets an empty list, not null.
            return MapToProgramSettingsList(dt);
        }

        public List<AgencyProgramSettings> GetProgramSettingsByAgencyCode(string agencyCode)
        {
            var dt = provider.GetProgramSettingsByAgencyCode(agencyCode);
            return MapToProgramSettingsList(dt);
        }

        /// <summary>
        /// No Id is passed. Whether a row is inserted or updated is left to the provider, working
        /// from the agency, program, term and enabled values sent, and a null AgencyCode goes as an
        /// empty string.
        /// </summary>
        public int UpsertProgramSetting(AgencyProgramSettings settings)
        {
            return provider.UpsertProgramSetting(
                settings.AgencyId, settings.AgencyCode ?? string.Empty,
                settings.ProgramId, settings.Term, settings.IsEnabled);
        }

        /// <summary>
        /// Deletes by the program-setting row Id, the value mapped to Id in
        /// MapToProgramSettingsList.
        /// </summary>
        public void DeleteProgramSetting(int id)
        {
            provider.DeleteProgramSetting(id);
        }

        /// <summary>
        /// Unlike the notification and bug-report builders, every column here must exist: a missing
        /// one throws from the DataRow indexer, and a DBNull in an int or bool column makes Convert
        /// throw InvalidCastException. Convert.ToBoolean also accepts numbers, so a bit stored as 1
        /// maps to true. The date casts need the column to hold a DateTimeOffset, so a DateTime
        /// value throws. A DBNull AgencyCode becomes an empty string through ToString.
        /// </summary>
        private AgencyPortalSettings MapToAgencyPortalSettings(DataRow row)
        {
            return new AgencyPortalSettings
            {
                AgencySiteSettingsId = System.Convert.ToInt32(row["AgencySiteSettingsId"]),
                AgencyId = System.Convert.ToInt32(row["AgencyId"]),
                AgencyCode = row["AgencyCode"].ToString() ?? string.Empty,
                MaskMvrClueResults = System.Convert.ToBoolean(row["MaskMvrClueResults"]),
                AgentsCanAutoLoginBridgeAttempts = System.Convert.ToBoolean(row["AgentsCanAutoLoginBridgeAttempts"]),
                AgentsCanTakeOverQuotesFromRelatedOffices = System.Convert.ToBoolean(row["AgentsCanTakeOverQuotesFromRelatedOffices"]),
                AgentsCanTakeOverQuotesFromRelatedFranchises = System.Convert.ToBoolean(row["AgentsCanTakeOverQuotesFromRelatedFranchises"]),
                AgentsCanManagePoliciesFromRelatedOffices = System.Convert.ToBoolean(row["AgentsCanManagePoliciesFromRelatedOffices"]),
                AgentsCanManagePoliciesFromRelatedFranchises = System.Convert.ToBoolean(row["AgentsCanManagePoliciesFromRelatedFranchises"]),
                AgentsCanOverrideAddressVerification = System.Convert.ToBoolean(row["AgentsCanOverrideAddressVerification"]),
                AgentsCanOverrideVinVerification = System.Convert.ToBoolean(row["AgentsCanOverrideVinVerification"]),
                DateCreated = (System.DateTimeOffset)row["DateCreated"],
                LastModified = (System.DateTimeOffset)row["LastModified"]
            };
        }

        /// <summary>
        /// Rows are mapped in table order under the same strict rules as MapToAgencyPortalSettings;
        /// an empty table returns an empty list.
        /// </summary>
        private List<AgencyProgramSettings> MapToProgramSettingsList(DataTable dt)
        {
            var output = new List<AgencyProgramSettings>();
            foreach (DataRow row in dt.Rows)
            {
                output.Add(new AgencyProgramSettings
                {
                    Id = System.Convert.ToInt32(row["Id"]),
                    AgencyId = System.Convert.ToInt32(row["AgencyId"]),
                    AgencyCode = row["AgencyCode"].ToString() ?? string.Empty,
                    ProgramId = System.Convert.ToInt32(row["ProgramId"]),
                    Term = System.Convert.ToInt32(row["Term"]),
                    IsEnabled = System.Convert.ToBoolean(row["IsEnabled"]),
                    DateCreated = (System.DateTimeOffset)row["DateCreated"],
                    LastModified = (System.DateTimeOffset)row["LastModified"]
                });
            }
            return output;
        }
    }
}
