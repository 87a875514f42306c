/*
 * Reads and changes validation rule configuration. Plain queries list active triggers, validators
 * and rules, while stored procedures read and change which rules apply to a program and trigger
 * pair. The NewCommand override keeps an open connection in the Connection property, adopting one
 * handed in or creating one from ConnectionString. The write methods call ExecuteNonQuery directly
 * on the command, and that call needs the connection to be open.
 */
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers

{
    public class ValidationRuleProvider : SqlDataHelper

    {
        public ValidationRuleProvider(string connectionString)

        {
            ConnectionString = connectionString;
        }

        public override SqlConnection NewConnection(string connectionString)
        {
            ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// Order matters: a supplied connection is adopted first, then a missing one is created,
        /// and only then is the state checked. As a result, Connection is never null when Open is
        /// called.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection != null)
            {
                Connection = connection;
            }

            if (Connection == null)
            {
                Connection = NewConnection();
            }

            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }

            return base.NewCommand(text, connection, transaction);
        }

        #region Rule Configuration Methods (Program-Specific Rules)

        /// <summary>
        /// Select all active triggers
        /// </summary>
        public virtual DataTable SelectAllTriggers()
        {
            // Soft-deleted triggers are excluded and the rest are sorted by name. SELECT * returns
            // whatever columns the table currently has, so readers should look columns up by name.
            using (SqlCommand command = NewQuery(
                "SELECT * FROM Catalogs.Triggers WHERE IsDeleted = 0 ORDER BY TriggerName"))
            {
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select all active validators
        /// </summary>
        public virtual DataTable SelectValidators()
        {
            // There is no ORDER BY, so row order is whatever the server returns; callers that need
            // a stable order must sort.
            using (SqlCommand command = NewQuery(
                "SELECT * FROM Catalogs.Validators WHERE IsDeleted = 0"))
            {
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select validators for a specific trigger
        /// </summary>
        public virtual DataTable SelectTriggerValidators(int triggerId)
        {
            // Filters by trigger, skips soft-deleted validators and sorts by ValidatorName.
            const string TEXT = @"
                SELECT v.* FROM Catalogs.Validators v
                WHERE v.TriggerId = @TriggerId AND v.IsDeleted = 0
                ORDER BY v.ValidatorName";

            using (SqlCommand command = NewQuery(TEXT))
            {
                AddParameter(command, "@TriggerId", SqlDbType.Int, triggerId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select all active rules
        /// </summary>
        public virtual DataTable SelectRules()
        {
            // Like SelectValidators, this is unordered and limited to rows with IsDeleted = 0.
            using (SqlCommand command = NewQuery(
                "SELECT * FROM Catalogs.Rules WHERE IsDeleted = 0"))
            {
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select rule configurations for a program and trigger
        /// </summary>
        public virtual DataTable SelectProgramTriggerRuleConfigurations(int programId, int triggerId)
        {
            // Both ids are bound as ints, and the result is whatever the procedure selects for
            // that pair.
            using (SqlCommand command = NewSproc("[Portal].[SelectProgramTriggerRuleConfigurations]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@TriggerId", SqlDbType.Int, triggerId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Select all available rules with configuration status for a specific program and trigger
        /// Returns both enabled and disabled rules
        /// </summary>
        public virtual DataTable SelectAllRulesWithConfiguration(int programId, int triggerId)
        {
            // The selection logic lives in the procedure; this method only binds the program and
            // trigger ids.
            using (SqlCommand command = NewSproc("[Portal].[SelectAllRulesWithConfiguration]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@TriggerId", SqlDbType.Int, triggerId);
                return FillTable(command);
            }
        }

        /// <summary>
        /// Set rule configuration as enabled or disabled (toggle switch)
        /// </summary>
        public virtual void SetEnabled(int programId, int triggerId, int ruleId, bool isEnabled)
        {
            // isEnabled is sent as a SQL bit, so true becomes 1 and false 0. The row count from
            // ExecuteNonQuery is ignored, so a call that changes nothing raises no error here.
            using (SqlCommand command = NewSproc("[Portal].[SetRuleEnabled]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@TriggerId", SqlDbType.Int, triggerId);
                AddParameter(command, "@RuleId", SqlDbType.Int, ruleId);
                AddParameter(command, "@IsEnabled", SqlDbType.Bit, isEnabled);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Add a validator-rule combination for a specific program and trigger.
        /// </summary>
        public virtual void AddRule(int programId, int triggerId, int ruleId)
        {
            // What happens on a duplicate program, trigger and rule combination is decided by the
            // procedure, not here.
            using (SqlCommand command = NewSproc("[Portal].[AddValidatorRule]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@TriggerId", SqlDbType.Int, triggerId);
                AddParameter(command, "@RuleId", SqlDbType.Int, ruleId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Remove a rule configuration for a specific program, trigger, and rule
        /// </summary>
        public void RemoveRule(int programId, int triggerId, int ruleId)
        {
            // Mirrors AddRule with the same three ids. The affected-row count is discarded, so
            // removing a rule that is not configured reports nothing back.
            using (SqlCommand command = NewSproc("[Portal].[RemoveValidationRule]"))
            {
                AddParameter(command, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(command, "@TriggerId", SqlDbType.Int, triggerId);
                AddParameter(command, "@RuleId", SqlDbType.Int, ruleId);
                command.ExecuteNonQuery();
            }
        }

        #endregion


    }
}
