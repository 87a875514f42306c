/*
 * Reads and writes vehicle firewall rules through stored procedures in the Portal schema, on top
 * of SqlDataHelper. Each public method builds a procedure command with NewSproc and binds its
 * arguments as typed parameters. It then runs the command with the helper's ExecuteScalar,
 * FillTable or ExecuteNonQuery inside a using block that disposes it. The connection string is
 * held in ConnectionString and can be replaced through NewConnection(string). The NewCommand
 * override keeps the helper's Connection in step with whatever connection a caller passes.
 */
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;
using System.Data;


namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class VehicleFirewallRuleProvider : SqlDataHelper
    {
        public VehicleFirewallRuleProvider(string connectionString)
        {
            this.ConnectionString = connectionString;
        }
        /// <summary>
        /// Overwrites the stored string, so this call and every later NewConnection() call,
        /// including the lazy one in NewCommand, use the new string.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
            return NewConnection();
        }

        public override SqlConnection NewConnection()
        {
            // Returns a new, unopened connection on each call; nothing here caches it.
            return new SqlConnection(this.ConnectionString);
        }

        /// <summary>
        /// A non-null connection argument replaces the stored Connection. When none is passed, one
        /// is created from ConnectionString only while none is stored yet.
        /// </summary>
        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection != null)
            {
                this.Connection = connection;
            }
            else if (this.Connection == null)
            {
                this.Connection = NewConnection();
            }
            // The base receives the original arguments, so a null connection is still passed on as
            // null even after the stored Connection has been filled in.
            return base.NewCommand(text, connection, transaction);
        }

        /// <summary>
        /// Each argument maps one-to-one onto a procedure parameter of the same name, with booleans
        /// bound as Bit and text as VarChar.
        /// </summary>
        public int InsertFirewallRule(int programId, string manufacturer, string ruleName, bool IsEnabled,
            int priority, int ruleTypeId, int startYear, int endYear, bool allVehicles, bool allowLiability,
            bool allowPhysicalDamage, string modelExpression, string bodyType)
        {
            using (SqlCommand c = NewSproc("[Portal].[InsertVehicleFirewallRule]"))
            {
                AddParameter(c, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(c, "@Manufacturer", SqlDbType.VarChar, manufacturer);
                AddParameter(c, "@RuleName", SqlDbType.VarChar, ruleName);
                AddParameter(c, "@IsEnabled", SqlDbType.Bit, IsEnabled);
                AddParameter(c, "@Priority", SqlDbType.Int, priority);
                AddParameter(c, "@RuleTypeId", SqlDbType.Int, ruleTypeId);
                AddParameter(c, "@StartYear", SqlDbType.Int, startYear);
                AddParameter(c, "@EndYear", SqlDbType.Int, endYear);
                AddParameter(c, "@AllVehicles", SqlDbType.Bit, allVehicles);
                AddParameter(c, "@AllowLiability", SqlDbType.Bit, allowLiability);
                AddParameter(c, "@AllowPhysicalDamage", SqlDbType.Bit, allowPhysicalDamage);
                AddParameter(c, "@ModelExpression", SqlDbType.VarChar, modelExpression);
                AddParameter(c, "@BodyType", SqlDbType.VarChar, bodyType);

                // The single value the procedure returns is read as an int and becomes the
                // method's result.
                return ExecuteScalar<int>(c);
            }
        }

        public DataTable? LoadFirewallRuleCounts(int programId)
        {
            using (SqlCommand c = NewSproc("[Portal].[GetFirewallRuleCounts]"))
            {
                AddParameter(c, "@ProgramId", SqlDbType.Int, programId);
                return FillTable(c);
            }
        }

        /// <summary>
        /// Both the program and the manufacturer are passed to the procedure, and how they filter
        /// the rows is decided there.
        /// </summary>
        public DataTable? LoadVehicleFirewallRules(int programId, string manufacturer)
        {
            using (SqlCommand c = NewSproc("[Portal].[LoadAllVehcleFirewallRules]"))
            {
                AddParameter(c, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(c, "@Manufacturer", SqlDbType.VarChar, manufacturer);
                return FillTable(c);
            }
        }

        public DataTable? LoadFirewallRule(int firewallRuleId)
        {
            using (SqlCommand c = NewSproc("[Portal].[LoadVehicleFirewallRule]"))
            {
                AddParameter(c, "@FirewallRuleId", SqlDbType.Int, firewallRuleId);
                return FillTable(c);
            }
        }

        public void UpdateVehicleFirewallRule(
            int firewallRuleId, int programId, string manufacturer, string ruleName, bool isEnabled,
            int priority, int ruleTypeId, int startYear, int endYear, bool allVehicles, bool allowLiability,
            bool allowPhysicalDamage, string modelExpression, string bodyType)
        {
            using (SqlCommand c = NewSproc("[Portal].[UpdateVehicleFirewallRule]"))
            {
                AddParameter(c, "@FirewallRuleId", SqlDbType.Int, firewallRuleId);
                AddParameter(c, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(c, "@Manufacturer", SqlDbType.VarChar, manufacturer);
                AddParameter(c, "@RuleName", SqlDbType.VarChar, ruleName);
                AddParameter(c, "@IsEnabled", SqlDbType.Bit, isEnabled);
                AddParameter(c, "@Priority", SqlDbType.Int, priority);
                AddParameter(c, "@RuleTypeId", SqlDbType.Int, ruleTypeId);
                AddParameter(c, "@StartYear", SqlDbType.Int, startYear);
                AddParameter(c, "@EndYear", SqlDbType.Int, endYear);
                AddParameter(c, "@AllVehicles", SqlDbType.Bit, allVehicles);
                AddParameter(c, "@AllowLiability", SqlDbType.Bit, allowLiability);
                AddParameter(c, "@AllowPhysicalDamage", SqlDbType.Bit, allowPhysicalDamage);
                AddParameter(c, "@ModelExpression", SqlDbType.VarChar, modelExpression);
                AddParameter(c, "@BodyType", SqlDbType.VarChar, bodyType);
                ExecuteNonQuery(c);
            }
        }

        /// <summary>
        /// Both the program id and the rule id are sent, so the procedure receives the program as
        /// well as the rule to delete.
        /// </summary>
        public void DeleteFirewallRule(int programId, int firewallRuleId)
        {
            using (SqlCommand c = NewSproc("[Portal].[DeleteVehicleFirewallRule]"))
            {
                AddParameter(c, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(c, "@FirewallRuleId", SqlDbType.Int, firewallRuleId);
                ExecuteNonQuery(c);
            }
        }

        public void EnableOrDisableFirewallRule(int programId, int firewallRuleId, bool isEnabled)
        {
            using (SqlCommand c = NewSproc("[Portal].[EnableOrDisabledVehicleFirewallRule]"))
            {
                AddParameter(c, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(c, "@FirewallRuleId", SqlDbType.Int, firewallRuleId);
                AddParameter(c, "@Status", SqlDbType.Bit, isEnabled);
                ExecuteNonQuery(c);
            }
        }
    }
}
