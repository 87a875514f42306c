/*
 * Reads and writes agency site settings and per-program settings with inline parameterized SQL
 * against the Portal schema, on top of the SqlDataHelper base. Connections made here are opened as
 * soon as they are created: NewConnection opens what it builds. The NewCommand override stores the
 * supplied or newly created connection in the Connection property and opens it if needed, before
 * the base builds the command. Every public method follows the same path of NewQuery, AddParameter
 * for each value, and one of FillTable, ExecuteScalar<int> or ExecuteNonQuery. ConnectionString
 * and Connection, once set, persist on the instance between calls.
 */
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    /// <summary>
    /// Handles all database interactions for agency site settings.
    /// </summary>
    public class AgencySiteSettingsProvider : SqlDataHelper
    {
        /// <summary>
        /// Only stores the string; the first connection is opened later, when NewConnection or
        /// NewCommand needs one.
        /// </summary>
        public AgencySiteSettingsProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        #region SqlDataHelper implementation (required by base)

        /// <summary>
        /// Overwrites the stored ConnectionString before delegating, so every later parameterless
        /// NewConnection on this instance also uses the new string.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
            return NewConnection();
        }

        /// <summary>
        /// Unlike a bare SqlConnection, the result is already open, and Open throws if the server
        /// cannot be reached; the caller receives an open connection and is responsible for
        /// disposing it.
        /// </summary>
        public override SqlConnection NewConnection()
        {
            var connection = new SqlConnection(ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Resolves the instance-wide Connection in three steps. A supplied connection replaces the
        /// stored one, a missing one is created through NewConnection, and any stored one not in
        /// the Open state is opened.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection != null)
            {
                // The supplied connection is kept on the instance, so a later call without one
                // finds it already set.
                Connection = connection;
            }

            // Reached when no connection was ever supplied or created; NewConnection returns an
            // opened connection, so the state check below then passes.
            if (Connection == null)
            {
                Connection = NewConnection();
            }

            // Covers a stored or supplied connection that was closed after earlier use.
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }

            // The base receives the original connection argument, possibly null, not the
            // Connection property resolved above. How the base handles that argument decides which
            // connection the command uses.
            return base.NewCommand(text, connection, transaction);
        }

        #endregion

        /// <summary>
        /// Returns the site settings for the specified agency ID.
        /// </summary>
        public DataTable GetSettingsByAgencyId(int agencyId)
        {
            // Filters on AgencyId only, so the table holds every matching row: it is empty when
            // the agency has no settings, and has more than one row if several rows share the id.
            string sql = @"
                SELECT 
                    AgencySiteSettingsId,
                    AgencyId,
                    AgencyCode,
                    MaskMvrClueResults,
                    AgentsCanAutoLoginBridgeAttempts,
                    AgentsCanTakeOverQuotesFromRelatedOffices,
                    AgentsCanTakeOverQuotesFromRelatedFranchises,
                    AgentsCanManagePoliciesFromRelatedOffices,
                    AgentsCanManagePoliciesFromRelatedFranchises,
                    AgentsCanOverrideAddressVerification,
                    AgentsCanOverrideVinVerification,
                    DateCreated,
                    LastModified
                FROM [Portal].[AgencySiteSettings]
                WHERE AgencyId = @AgencyId";

            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@AgencyId", SqlDbType.Int, agencyId);
            return FillTable(cmd);
        }

        /// <summary>
        /// Returns the site settings for the specified agency code.
        /// </summary>
        public DataTable GetSettingsByAgencyCode(string agencyCode)
        {
            // Same column list as GetSettingsByAgencyId, so keep both in step; the code is bound
            // as NVarChar, matching how InsertSettings writes it.
            string sql = @"
                SELECT 
                    AgencySiteSettingsId,
                    AgencyId,
                    AgencyCode,
                    MaskMvrClueResults,
                    AgentsCanAutoLoginBridgeAttempts,
                    AgentsCanTakeOverQuotesFromRelatedOffices,
                    AgentsCanTakeOverQuotesFromRelatedFranchises,
                    AgentsCanManagePoliciesFromRelatedOffices,
                    AgentsCanManagePoliciesFromRelatedFranchises,
                    AgentsCanOverrideAddressVerification,
                    AgentsCanOverrideVinVerification,
                    DateCreated,
                    LastModified
                FROM [Portal].[AgencySiteSettings]
                WHERE AgencyCode = @AgencyCode";

            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@AgencyCode", SqlDbType.NVarChar, agencyCode);
            return FillTable(cmd);
        }

        /// <summary>
        /// Inserts agency site settings and returns the generated identity value.
        /// </summary>
        public int InsertSettings(int agencyId, string agencyCode, bool maskMvrClueResults,
            bool agentsCanAutoLoginBridgeAttempts, bool agentsCanTakeOverQuotesFromRelatedOffices,
            bool agentsCanTakeOverQuotesFromRelatedFranchises, bool agentsCanManagePoliciesFromRelatedOffices,
            bool agentsCanManagePoliciesFromRelatedFranchises, bool agentsCanOverrideAddressVerification,
            bool agentsCanOverrideVinVerification)
        {
            // The identity is read in the same batch with SCOPE_IDENTITY, so it is the id
            // generated by this INSERT and not one from a trigger in another scope. DateCreated
            // and LastModified are not set by this statement.
            string sql = @"
                INSERT INTO [Portal].[AgencySiteSettings] 
                (
                    AgencyId,
                    AgencyCode,
                    MaskMvrClueResults,
                    AgentsCanAutoLoginBridgeAttempts,
                    AgentsCanTakeOverQuotesFromRelatedOffices,
                    AgentsCanTakeOverQuotesFromRelatedFranchises,
                    AgentsCanManagePoliciesFromRelatedOffices,
                    AgentsCanManagePoliciesFromRelatedFranchises,
                    AgentsCanOverrideAddressVerification,
                    AgentsCanOverrideVinVerification
                )
                VALUES 
                (
                    @AgencyId,
                    @AgencyCode,
                    @MaskMvrClueResults,
                    @AgentsCanAutoLoginBridgeAttempts,
                    @AgentsCanTakeOverQuotesFromRelatedOffices,
                    @AgentsCanTakeOverQuotesFromRelatedFranchises,
                    @AgentsCanManagePoliciesFromRelatedOffices,
                    @AgentsCanManagePoliciesFromRelatedFranchises,
                    @AgentsCanOverrideAddressVerification,
                    @AgentsCanOverrideVinVerification
                );
                SELECT CAST(SCOPE_IDENTITY() AS INT);";

            // Every placeholder in the SQL above needs exactly one AddParameter call below; SQL
            // Server rejects the batch at run time if one is missing.
            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@AgencyId", SqlDbType.Int, agencyId);
            AddParameter(cmd, "@AgencyCode", SqlDbType.NVarChar, agencyCode);
            AddParameter(cmd, "@MaskMvrClueResults", SqlDbType.Bit, maskMvrClueResults);
            AddParameter(cmd, "@AgentsCanAutoLoginBridgeAttempts", SqlDbType.Bit, agentsCanAutoLoginBridgeAttempts);
            AddParameter(cmd, "@AgentsCanTakeOverQuotesFromRelatedOffices", SqlDbType.Bit, agentsCanTakeOverQuotesFromRelatedOffices);
            AddParameter(cmd, "@AgentsCanTakeOverQuotesFromRelatedFranchises", SqlDbType.Bit, agentsCanTakeOverQuotesFromRelatedFranchises);
            AddParameter(cmd, "@AgentsCanManagePoliciesFromRelatedOffices", SqlDbType.Bit, agentsCanManagePoliciesFromRelatedOffices);
            AddParameter(cmd, "@AgentsCanManagePoliciesFromRelatedFranchises", SqlDbType.Bit, agentsCanManagePoliciesFromRelatedFranchises);
            AddParameter(cmd, "@AgentsCanOverrideAddressVerification", SqlDbType.Bit, agentsCanOverrideAddressVerification);
            AddParameter(cmd, "@AgentsCanOverrideVinVerification", SqlDbType.Bit, agentsCanOverrideVinVerification);

            return ExecuteScalar<int>(cmd);
        }

        /// <summary>
        /// Updates the agency site settings.
        /// </summary>
        public void UpdateSettings(int agencySiteSettingsId, bool maskMvrClueResults,
            bool agentsCanAutoLoginBridgeAttempts, bool agentsCanTakeOverQuotesFromRelatedOffices,
            bool agentsCanTakeOverQuotesFromRelatedFranchises, bool agentsCanManagePoliciesFromRelatedOffices,
            bool agentsCanManagePoliciesFromRelatedFranchises, bool agentsCanOverrideAddressVerification,
            bool agentsCanOverrideVinVerification)
        {
            // AgencyId and AgencyCode are not in the SET list, so this statement cannot move a row
            // to another agency. LastModified is stamped with the server's UTC time rather than a
            // client value.
            string sql = @"
                UPDATE [Portal].[AgencySiteSettings]
                SET 
                    MaskMvrClueResults = @MaskMvrClueResults,
                    AgentsCanAutoLoginBridgeAttempts = @AgentsCanAutoLoginBridgeAttempts,
                    AgentsCanTakeOverQuotesFromRelatedOffices = @AgentsCanTakeOverQuotesFromRelatedOffices,
                    AgentsCanTakeOverQuotesFromRelatedFranchises = @AgentsCanTakeOverQuotesFromRelatedFranchises,
                    AgentsCanManagePoliciesFromRelatedOffices = @AgentsCanManagePoliciesFromRelatedOffices,
                    AgentsCanManagePoliciesFromRelatedFranchises = @AgentsCanManagePoliciesFromRelatedFranchises,
                    AgentsCanOverrideAddressVerification = @AgentsCanOverrideAddressVerification,
                    AgentsCanOverrideVinVerification = @AgentsCanOverrideVinVerification,
                    LastModified = GETUTCDATE()
                WHERE AgencySiteSettingsId = @AgencySiteSettingsId";

            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@AgencySiteSettingsId", SqlDbType.Int, agencySiteSettingsId);
            AddParameter(cmd, "@MaskMvrClueResults", SqlDbType.Bit, maskMvrClueResults);
            AddParameter(cmd, "@AgentsCanAutoLoginBridgeAttempts", SqlDbType.Bit, agentsCanAutoLoginBridgeAttempts);
            AddParameter(cmd, "@AgentsCanTakeOverQuotesFromRelatedOffices", SqlDbType.Bit, agentsCanTakeOverQuotesFromRelatedOffices);
            AddParameter(cmd, "@AgentsCanTakeOverQuotesFromRelatedFranchises", SqlDbType.Bit, agentsCanTakeOverQuotesFromRelatedFranchises);
            AddParameter(cmd, "@AgentsCanManagePoliciesFromRelatedOffices", SqlDbType.Bit, agentsCanManagePoliciesFromRelatedOffices);
            AddParameter(cmd, "@AgentsCanManagePoliciesFromRelatedFranchises", SqlDbType.Bit, agentsCanManagePoliciesFromRelatedFranchises);
            AddParameter(cmd, "@AgentsCanOverrideAddressVerification", SqlDbType.Bit, agentsCanOverrideAddressVerification);
            AddParameter(cmd, "@AgentsCanOverrideVinVerification", SqlDbType.Bit, agentsCanOverrideVinVerification);

            // No affected-row count is checked, so an id with no row changes nothing and the
            // caller is not told.
            ExecuteNonQuery(cmd);
        }

        #region Program Settings (AgencySiteSettingsPrograms)

        /// <summary>
        /// Returns the program settings for the specified agency ID.
        /// </summary>
        public DataTable GetProgramSettingsByAgencyId(int agencyId)
        {
            // Returns only rows stored under that agency id, without the franchise, office and
            // agent lookup done by GetProgramSettingsByAgencyCode.
            string sql = @"
                SELECT 
                    Id,
                    AgencyId,
                    AgencyCode,
                    ProgramId,
                    Term,
                    IsEnabled,
                    DateCreated,
                    LastModified
                FROM [Portal].[AgencySiteSettingsPrograms]
                WHERE AgencyId = @AgencyId";

            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@AgencyId", SqlDbType.Int, agencyId);
            return FillTable(cmd);
        }

        /// <summary>
        /// Returns the program settings for the specified agency code OR hierarchy code (Franchise/Office/Agent).
        /// </summary>
        public DataTable GetProgramSettingsByAgencyCode(string agencyCode)
        {
            // The left joins walk from agency to franchises, offices and agents, and the code is
            // compared at all four levels. As a result, a franchise, office or agent code resolves
            // to every program setting of its agency. IsDeleted = 0 sits in the join conditions
            // rather than the WHERE clause, so deleted children are skipped without dropping the
            // setting row. DISTINCT is needed because the joins multiply rows: an agency with 2
            // franchises of 3 offices each yields 6 copies of every setting before DISTINCT.
            string sql = @"
             SELECT DISTINCT ASSP.Id,
                    ASSP.AgencyId,
                    ASSP.AgencyCode,
                    ASSP.ProgramId,
                    ASSP.Term,
                    ASSP.IsEnabled,
                    ASSP.DateCreated,
                    ASSP.LastModified
                FROM [Portal].[AgencySiteSettingsPrograms] ASSP
                LEFT JOIN [Portal].[InsuranceFranchises] F 
                    ON ASSP.AgencyId = F.AgencyId 
                    AND F.IsDeleted = 0
                LEFT JOIN [Portal].[InsuranceOffices] IO
                    ON F.FranchiseId = IO.FranchiseId
                    AND IO.IsDeleted = 0
                LEFT JOIN [Portal].[InsuranceAgents] IA
                    ON IO.OfficeId = IA.OfficeId
                    AND IA.IsDeleted = 0
                WHERE ASSP.AgencyCode = @ProducerCode 
                   OR F.FranchiseCode = @ProducerCode 
                   OR IO.OfficeCode = @ProducerCode 
                   OR IA.ProducerCode = @ProducerCode;
                ";

            using var cmd = NewQuery(sql);
            // The method argument is bound as @ProducerCode, the name the SQL uses in all four
            // comparisons.
            AddParameter(cmd, "@ProducerCode", SqlDbType.NVarChar, agencyCode);
            return FillTable(cmd);
        }

        /// <summary>
        /// Upserts a program setting for a site/agency context.
        /// </summary>
        public int UpsertProgramSetting(int agencyId, string agencyCode, int programId, int term, bool isEnabled)
        {
            // Rows are matched on the triple AgencyId, ProgramId and Term. A match updates only
            // IsEnabled and LastModified, so AgencyCode keeps its first value; no match inserts a
            // new row. OUTPUT INSERTED.Id yields the row id in both branches, because INSERTED
            // also holds the updated row. For example, calling with agency 5, program 2 and term
            // 12 first inserts a row and returns a new id. A second call with isEnabled false then
            // updates that row and returns the same id.
            string sql = @"
                MERGE [Portal].[AgencySiteSettingsPrograms] AS target
                USING (SELECT @AgencyId AS AgencyId, @ProgramId AS ProgramId, @Term AS Term) AS source
                ON (target.AgencyId = source.AgencyId AND target.ProgramId = source.ProgramId AND target.Term = source.Term)
                WHEN MATCHED THEN
                    UPDATE SET 
                        IsEnabled = @IsEnabled,
                        LastModified = GETUTCDATE()
                WHEN NOT MATCHED THEN
                    INSERT (AgencyId, AgencyCode, ProgramId, Term, IsEnabled)
                    VALUES (@AgencyId, @AgencyCode, @ProgramId, @Term, @IsEnabled)
                OUTPUT INSERTED.Id;";

            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@AgencyId", SqlDbType.Int, agencyId);
            AddParameter(cmd, "@AgencyCode", SqlDbType.NVarChar, agencyCode);
            AddParameter(cmd, "@ProgramId", SqlDbType.Int, programId);
            AddParameter(cmd, "@Term", SqlDbType.Int, term);
            AddParameter(cmd, "@IsEnabled", SqlDbType.Bit, isEnabled);

            // The id comes from the OUTPUT row, read as the scalar result.
            return ExecuteScalar<int>(cmd);
        }

        /// <summary>
        /// Deletes a program setting.
        /// </summary>
        public void DeleteProgramSetting(int id)
        {
            // Deletes by primary Id only; an unknown id deletes nothing and this method raises no
            // error for it.
            string sql = "DELETE FROM [Portal].[AgencySiteSettingsPrograms] WHERE Id = @Id";
            using var cmd = NewQuery(sql);
            AddParameter(cmd, "@Id", SqlDbType.Int, id);
            ExecuteNonQuery(cmd);
        }

        #endregion
    }
}
