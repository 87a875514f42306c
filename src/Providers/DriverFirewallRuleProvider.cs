/*
 * Inserts, updates and lists driver firewall rules through stored procedures in the Portal schema.
 * A rule carries a program id, name, priority, enabled and all-drivers flags, and a license status
 * id. It also has start and end bounds for age, experience and points, liability and physical
 * damage permissions, and a county. Insert returns the new rule's id as a scalar. Update sends the
 * same fields plus the rule id and an IsDeleted flag; this class has no separate delete method.
 * Listing takes no filter and returns the procedure's rows as a table.
 */
using Microsoft.Data.SqlClient;
using CysaRio.Helpers.Data;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    public class DriverFirewallRuleProvider : SqlDataHelper
    {
        public DriverFirewallRuleProvider(string connectionString)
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

        protected override SqlCommand NewCommand(string text, SqlConnection connection, SqlTransaction transaction)
        {
            if (connection == null) connection = NewConnection();
            return base.NewCommand(text, connection, transaction);
        }

        public int InsertDriverFirewallRule(int programId, string ruleName, int priority, bool isEnabled, bool allDrivers,
            int licenseStatusId, int ageStart, int ageEnd, int expirenceStart, int experienceEnd,
            int pointsStart, int pointsEnd, bool allowLiability, bool allowPhysicalDamage, string county)
        {
            using (var cmd = NewSproc("[Portal].[InsertDriverFirewallRule]"))
            {
                AddParameter(cmd, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(cmd, "@RuleName", SqlDbType.VarChar, ruleName);
                AddParameter(cmd, "@Priority", SqlDbType.Int, priority);
                AddParameter(cmd, "@IsEnabled", SqlDbType.Bit, isEnabled);
                AddParameter(cmd, "@AllDrivers", SqlDbType.Bit, allDrivers);
                AddParameter(cmd, "@LicenseStatusId", SqlDbType.Int, licenseStatusId);
                AddParameter(cmd, "@AgeStart", SqlDbType.Int, ageStart);
                AddParameter(cmd, "@AgeEnd", SqlDbType.Int, ageEnd);
                // Each parameter name must match the procedure's declared name exactly, so these
                // names cannot be changed on this side alone.
                AddParameter(cmd, "@ExpirenceStart", SqlDbType.Int, expirenceStart);
                AddParameter(cmd, "@ExperienceEnd", SqlDbType.Int, experienceEnd);
                AddParameter(cmd, "@PointsStart", SqlDbType.Int, pointsStart);
                AddParameter(cmd, "@PointsEnd", SqlDbType.Int, pointsEnd);
                AddParameter(cmd, "@AllowLiability", SqlDbType.Bit, allowLiability);
                AddParameter(cmd, "@AllowPhysicalDamage", SqlDbType.Bit, allowPhysicalDamage);
                AddParameter(cmd, "@County", SqlDbType.VarChar, county);
                // The new rule's id is taken from the first value the procedure returns, converted
                // to int.
                return this.ExecuteScalar<int>(cmd);
            }
        }
        
        /// <summary>
        /// Every field is sent on each update, so a caller changing one value must still supply the
        /// current values of all the others.
        /// </summary>
        public void UpdateDriverFirewallRule(int firewallRuleId, int programId, string ruleName, int priority, bool isEnabled,
            bool allDrivers, int licenseStatusId, int ageStart, int ageEnd, int expirenceStart, int experienceEnd,
            int pointsStart, int pointsEnd, bool allowLiability, bool allowPhysicalDamage, string county, bool isDeleted)
        {
            using (var cmd = NewSproc("[Portal].[UpdateDriverFirewallRule]"))
            {
                AddParameter(cmd, "@FirewallRuleId", SqlDbType.Int, firewallRuleId);
                AddParameter(cmd, "@ProgramId", SqlDbType.Int, programId);
                AddParameter(cmd, "@RuleName", SqlDbType.VarChar, ruleName);
                AddParameter(cmd, "@Priority", SqlDbType.Int, priority);
                AddParameter(cmd, "@IsEnabled", SqlDbType.Bit, isEnabled);
                AddParameter(cmd, "@AllDrivers", SqlDbType.Bit, allDrivers);
                AddParameter(cmd, "@LicenseStatusId", SqlDbType.Int, licenseStatusId);
                AddParameter(cmd, "@AgeStart", SqlDbType.Int, ageStart);
                AddParameter(cmd, "@AgeEnd", SqlDbType.Int, ageEnd);
                AddParameter(cmd, "@ExpirenceStart", SqlDbType.Int, expirenceStart);
                AddParameter(cmd, "@ExperienceEnd", SqlDbType.Int, experienceEnd);
                AddParameter(cmd, "@PointsStart", SqlDbType.Int, pointsStart);
                AddParameter(cmd, "@PointsEnd", SqlDbType.Int, pointsEnd);
                AddParameter(cmd, "@AllowLiability", SqlDbType.Bit, allowLiability);
                AddParameter(cmd, "@AllowPhysicalDamage", SqlDbType.Bit, allowPhysicalDamage);
                AddParameter(cmd, "@County", SqlDbType.VarChar, county);
                // Only the update procedure receives IsDeleted; an inserted rule has no such
                // parameter.
                AddParameter(cmd, "@IsDeleted", SqlDbType.Bit, isDeleted);
                ExecuteNonQuery(cmd);
            }
        }

        public DataTable SelectAllDriverFirewallRules()
        {
            using (var cmd = NewSproc("[Portal].[SelectDriverFirewallRules]"))
            {
                return FillTable(cmd);
            }
        }
    }
}
