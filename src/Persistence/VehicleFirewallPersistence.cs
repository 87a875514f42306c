/*
 * Provides cached access to vehicle firewall rules for a program. Reads look up a key built from
 * the method name and arguments and fall back to the rule provider, turning its rows into
 * VehicleFirewallRule objects. Every write (insert, update, delete or enable toggle) first calls
 * the base RemoveAll and then passes the rule's values to the provider. Null text fields are sent
 * as empty strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class VehicleFirewallPersistence : AbstractPersistence
    {
        private readonly VehicleFirewallRuleProvider vehicleFirewallRuleProvider;

        public VehicleFirewallPersistence(ICacheProvider cache, VehicleFirewallRuleProvider vehicleFirewallRuleProvider) : base(cache)
        {
            this.vehicleFirewallRuleProvider = vehicleFirewallRuleProvider;
        }

        protected override string CacheRegion => "VehicleFirewallPersistence";

        /// <summary>
        /// Each column is copied only when IsNullOrMissing lets it through; otherwise the property
        /// keeps the value of a new VehicleFirewallRule.
        /// </summary>
        private VehicleFirewallRule BuildFirewallRule(DataRow row)
        {
            VehicleFirewallRule responseItem = new VehicleFirewallRule();
            if (!row.IsNullOrMissing("FirewallRuleId")) responseItem.FirewallRuleId = row.Field<int>("FirewallRuleId");
            if (!row.IsNullOrMissing("ProgramId")) responseItem.ProgramId = row.Field<int>("ProgramId");
            if (!row.IsNullOrMissing("RuleName")) responseItem.RuleName = row.Field<string?>("RuleName");
            if (!row.IsNullOrMissing("IsDeleted")) responseItem.IsDeleted = row.Field<bool>("IsDeleted");
            if (!row.IsNullOrMissing("IsEnabled")) responseItem.IsEnabled = row.Field<bool>("IsEnabled");
            if (!row.IsNullOrMissing("Priority")) responseItem.Priority = row.Field<int>("Priority");
            if (!row.IsNullOrMissing("RuleTypeId")) responseItem.RuleTypeId = row.Field<int>("RuleTypeId");
            if (!row.IsNullOrMissing("StartYear")) responseItem.StartYear = row.Field<int>("StartYear");
            if (!row.IsNullOrMissing("EndYear")) responseItem.EndYear = row.Field<int>("EndYear");
            if (!row.IsNullOrMissing("AllVehicles")) responseItem.AllVehicles = row.Field<bool>("AllVehicles");
            if (!row.IsNullOrMissing("AllowLiability")) responseItem.AllowLiability = row.Field<bool>("AllowLiability");
            if (!row.IsNullOrMissing("AllowPhysicalDamage")) responseItem.AllowPhysicalDamage = row.Field<bool>("AllowPhysicalDamage");
            if (!row.IsNullOrMissing("Manufacturer")) responseItem.Manufacturer = row.Field<string?>("Manufacturer");
            if (!row.IsNullOrMissing("ModelName")) responseItem.ModelName = row.Field<string?>("ModelName");
            if (!row.IsNullOrMissing("ModelExpression")) responseItem.ModelExpression = row.Field<string?>("ModelExpression");
            if (!row.IsNullOrMissing("BodyType")) responseItem.BodyType = row.Field<string?>("BodyType");
            if (!row.IsNullOrMissing("DateAdded")) responseItem.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified")) responseItem.LastModified = row.Field<DateTimeOffset>("LastModified");
            return responseItem;
        }

        public DataTable LoadFirewallRuleCounts(int programId)
        {
            string key = $"LoadFirewallRuleCounts({programId})";
            DataTable cached = FromCache<DataTable>(key);
            // A cached table counts as a hit only when it has rows. An empty or null database
            // result returns null without caching, so the next call queries again.
            if (!cached.IsNullOrEmpty())
                return cached;

            DataTable database = vehicleFirewallRuleProvider.LoadFirewallRuleCounts(programId);
            if (database.IsNullOrEmpty())
                return null;

            ToCache(key, database);

            return database;
        }

        public List<VehicleFirewallRule> LoadFirewallRules(int programId, string make)
        {
            // The make goes into the key exactly as given: program 5 with Ford and with FORD
            // builds LoadFirewallRules(5,Ford) and LoadFirewallRules(5,FORD).
            string key = $"LoadFirewallRules({programId},{make})";
            List<VehicleFirewallRule> cached = FromCache<List<VehicleFirewallRule>>(key);
            if (cached != null)
                return cached;

            DataTable database = vehicleFirewallRuleProvider.LoadVehicleFirewallRules(programId, make);
            // An empty database result returns a new empty list without caching it, so a make with
            // no rules is queried on every call.
            if (database.IsNullOrEmpty())
                return new List<VehicleFirewallRule>();

            cached = database.AsEnumerable().Select(X => BuildFirewallRule(X)).ToList();
            ToCache(key, cached);

            return cached;
        }

        public VehicleFirewallRule LoadFirewallRule(int firewallRuleId)
        {
            string key = $"LoadFirewallRule({firewallRuleId})";
            VehicleFirewallRule cached = FromCache<VehicleFirewallRule>(key);
            if (cached != null) return cached;

            DataTable database = vehicleFirewallRuleProvider.LoadFirewallRule(firewallRuleId);
            if (database.IsNullOrEmpty()) return null;

            // If the provider returns several rows, only the first is used.
            cached = BuildFirewallRule(database.Rows[0]);
            ToCache(key, cached);

            return cached;
        }

        public int InsertFirewallRule(VehicleFirewallRule rule)
        {
            // One rule change can alter counts, per-make lists and single-rule entries, whose keys
            // this method cannot list, so the whole set goes through RemoveAll before the write.
            RemoveAll();
            int ruleId = vehicleFirewallRuleProvider.InsertFirewallRule(rule.ProgramId, rule.Manufacturer ?? string.Empty, rule.RuleName ?? string.Empty, rule.IsEnabled, rule.Priority, rule.RuleTypeId, rule.StartYear, rule.EndYear, rule.AllVehicles, rule.AllowLiability, rule.AllowPhysicalDamage, rule.ModelExpression ?? string.Empty, rule.BodyType ?? string.Empty);
            // The new id is written back onto the rule that was passed in, as well as returned.
            rule.FirewallRuleId = ruleId;

            return ruleId;
        }

        public void UpdateFirewallRule(VehicleFirewallRule rule)
        {
            RemoveAll();
            vehicleFirewallRuleProvider.UpdateVehicleFirewallRule(rule.FirewallRuleId, rule.ProgramId, rule.Manufacturer ?? string.Empty, rule.RuleName ?? string.Empty, rule.IsEnabled, rule.Priority, rule.RuleTypeId, rule.StartYear, rule.EndYear, rule.AllVehicles, rule.AllowLiability, rule.AllowPhysicalDamage, rule.ModelExpression ?? string.Empty, rule.BodyType ?? string.Empty);
        }

        public void DeleteFirewallRule(int programId, int ruleId)
        {
            // Cleared the same way as insert and update, so deleted rules stop appearing in cached
            // lists and counts.
            RemoveAll();
            vehicleFirewallRuleProvider.DeleteFirewallRule(programId, ruleId);
        }

        public void ToggleFirewallRule(int programId, int firewallRuleId, bool enabled)
        {
            RemoveAll();
            vehicleFirewallRuleProvider.EnableOrDisableFirewallRule(programId, firewallRuleId, enabled);
        }
    }
}
