/*
 * Maps validation triggers, validators, rules and per-program rule configurations from
 * ValidationRuleProvider tables into entity objects, and caches the resulting lists in the
 * injected cache provider. Each Select method follows the same cache-aside order: look up a key
 * and return a non-empty hit. Otherwise it queries the provider, maps every row with one of the
 * public Build methods, stores the list and returns it. SetEnabled, AddRule and RemoveRule change
 * rule configuration through the provider and wipe the entire cache on both sides of the call, so
 * every cached list is rebuilt on its next read.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Persistence;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class ValidationRulePersistence : AbstractPersistence
    {
        private readonly ValidationRuleProvider provider;

        /// <summary>
        /// The cache is supplied by the caller rather than created here. The write methods below
        /// clear it directly through the base class's _cache field.
        /// </summary>
        public ValidationRulePersistence(ICacheProvider cache, ValidationRuleProvider validationRuleProvider): base(cache)
        {
            this.provider = validationRuleProvider;
        }

        protected override string CacheRegion => "ValidatorRulePersistence";

        /// <summary>
        /// Copies each column only when it is present and non-null, leaving other properties at
        /// their defaults, so a table with fewer columns still maps. Description is read from the
        /// TriggerDescription column.
        /// </summary>
        public TriggerDefinition BuildTriggerDefinition(DataRow row)
        {
            TriggerDefinition trigger = new TriggerDefinition();
            if (!row.IsNullOrMissing("TriggerId"))
                trigger.TriggerId = row.Field<int>("TriggerId");
            if (!row.IsNullOrMissing("TriggerName"))
                trigger.TriggerName = row.Field<string?>("TriggerName");
            if (!row.IsNullOrMissing("TriggerDescription"))
                trigger.Description = row.Field<string?>("TriggerDescription");
            if (!row.IsNullOrMissing("IsDeleted"))
                trigger.IsDeleted = row.Field<bool>("IsDeleted");
            if (!row.IsNullOrMissing("DateAdded"))
                trigger.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified"))
                trigger.LastModified = row.Field<DateTimeOffset>("LastModified");
            return trigger;
        }

        /// <summary>
        /// Reads the RuleDescription and RuleCode columns into Description and Code. As in the
        /// other builders, absent or null columns are skipped rather than throwing.
        /// </summary>
        public RuleDefintion BuildRuleDefinition(DataRow row)
        {
            RuleDefintion definition = new RuleDefintion();
            if (!row.IsNullOrMissing("RuleId"))
                definition.RuleId = row.Field<int>("RuleId");
            if (!row.IsNullOrMissing("RuleName"))
                definition.RuleName = row.Field<string?>("RuleName");
            if (!row.IsNullOrMissing("RuleDescription"))
                definition.Description = row.Field<string?>("RuleDescription");
            if (!row.IsNullOrMissing("RuleCode"))
                definition.Code = row.Field<string?>("RuleCode");
            if (!row.IsNullOrMissing("IsDeleted"))
                definition.IsDeleted = row.Field<bool>("IsDeleted");
            if (!row.IsNullOrMissing("DateAdded"))
                definition.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified"))
                definition.LastModified = row.Field<DateTimeOffset>("LastModified");
            return definition;
        }

        /// <summary>
        /// ValidatorName is stored in Name, and TriggerId is kept on the validator. Both
        /// SelectTriggerValidators and SelectAllValidators map their rows through here.
        /// </summary>
        public ValidatorDefinition BuildValidatorDefinition(DataRow row)
        {
            ValidatorDefinition definition = new ValidatorDefinition();
            if (!row.IsNullOrMissing("ValidatorId"))
                definition.ValidatorId = row.Field<int>("ValidatorId");
            if (!row.IsNullOrMissing("ValidatorName"))
                definition.Name = row.Field<string?>("ValidatorName");
            if (!row.IsNullOrMissing("ValidatorDescription"))
                definition.Description = row.Field<string?>("ValidatorDescription");
            if (!row.IsNullOrMissing("TriggerId"))
                definition.TriggerId = row.Field<int>("TriggerId");
            if (!row.IsNullOrMissing("IsDeleted"))
                definition.IsDeleted = row.Field<bool>("IsDeleted");
            if (!row.IsNullOrMissing("DateAdded"))
                definition.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified"))
                definition.LastModified = row.Field<DateTimeOffset>("LastModified");
            return definition;
        }

        /// <summary>
        /// Combines the configuration columns ProgramId, TriggerId, RuleId, IsEnabled and
        /// ExecutionOrder with the trigger and rule names, descriptions and code from the same row,
        /// so one row yields a self-contained entry. Both program-and-trigger queries below use
        /// this builder.
        /// </summary>
        public RuleConfiguration BuildRuleConfiguration(DataRow row)
        {
            RuleConfiguration configuration = new RuleConfiguration();
            
            if (!row.IsNullOrMissing("ProgramId"))
                configuration.ProgramId = row.Field<int>("ProgramId");
            if (!row.IsNullOrMissing("TriggerId"))
                configuration.TriggerId = row.Field<int>("TriggerId");
            if (!row.IsNullOrMissing("RuleId"))
                configuration.RuleId = row.Field<int>("RuleId");
            if (!row.IsNullOrMissing("IsEnabled"))
                configuration.IsEnabled = row.Field<bool>("IsEnabled");
            if (!row.IsNullOrMissing("ExecutionOrder"))
                configuration.ExecutionOrder = row.Field<int>("ExecutionOrder");
            if (!row.IsNullOrMissing("TriggerName"))
                configuration.TriggerName = row.Field<string?>("TriggerName");
            if (!row.IsNullOrMissing("TriggerDescription"))
                configuration.TriggerDescription = row.Field<string?>("TriggerDescription");
            if (!row.IsNullOrMissing("RuleName"))
                configuration.RuleName = row.Field<string?>("RuleName");
            if (!row.IsNullOrMissing("RuleCode"))
                configuration.RuleCode = row.Field<string?>("RuleCode");
            if (!row.IsNullOrMissing("RuleDescription"))
                configuration.RuleDescription = row.Field<string?>("RuleDescription");

            return configuration;
        }

        public List<TriggerDefinition> SelectAllTriggers()
        {
            // A cached list is returned only when it is non-empty, and an empty provider result is
            // returned without being cached. So when there are no triggers, the provider is
            // queried on every call.
            string key = WrapKey("all_triggers");
            List<TriggerDefinition>? result = FromCache<List<TriggerDefinition>>(key);
            if (!result.IsNullOrEmpty())
                return result;
            DataTable table = provider.SelectAllTriggers();
            if(table.IsNullOrEmpty())
                return new List<TriggerDefinition>();
            // Each row becomes one TriggerDefinition, in table order, before the whole list is
            // cached under the key.
            result = table.AsEnumerable().Select(BuildTriggerDefinition).ToList();
            ToCache(key, result);
            return result;
        }

        public List<ValidatorDefinition> SelectTriggerValidators(int triggerId)
        {
            // The key carries the trigger id, so each trigger's validators are cached separately:
            // trigger 7 gives trigger_validators(7) before wrapping.
            string key = WrapKey($"trigger_validators({triggerId})");
            List<ValidatorDefinition>? result = FromCache<List<ValidatorDefinition>>(key);
            if (!result.IsNullOrEmpty())
                return result;
            DataTable table = provider.SelectTriggerValidators(triggerId);
            if (table.IsNullOrEmpty())
                return new List<ValidatorDefinition>();
            result = table.AsEnumerable().Select(BuildValidatorDefinition).ToList();
            ToCache(key, result);
            return result;
        }

        /// <summary>
        /// The program, trigger and rule ids together pick the configuration whose enabled flag is
        /// passed to the provider.
        /// </summary>
        public void SetEnabled(int programId, int triggerId, int ruleId, bool isEnabled)
        {
            // The entire cache is cleared, not just the affected keys. This happens before the
            // write and again after it, so a concurrent read cannot keep the old state.
            this._cache.ClearAll();
            this.provider.SetEnabled(programId, triggerId, ruleId, isEnabled);
            this._cache.ClearAll();
        }

        public void AddRule(int programId, int triggerId, int ruleId)
        {
            // Clears every cached entry before the insert and after it, so no list keyed by program
            // or trigger survives the change.
            this._cache.ClearAll();
            this.provider.AddRule(programId, triggerId, ruleId);
            this._cache.ClearAll();
        }

        public List<ValidatorDefinition> SelectAllValidators()
        {
            // This key and the rules key below are passed to the cache as plain strings without
            // WrapKey, unlike the trigger-based keys.
            string key = "validators";
            List<ValidatorDefinition>? result = FromCache<List<ValidatorDefinition>>(key);
            if (!result.IsNullOrEmpty())
                return result;
            DataTable table = provider.SelectValidators();
            if (table.IsNullOrEmpty())
                return new List<ValidatorDefinition>();
            result = table.AsEnumerable().Select(BuildValidatorDefinition).ToList();
            ToCache(key, result);
            return result;
        }

        public List<RuleDefintion> SelectAllRules()
        {
            // Caches under the fixed key rules and maps each provider row through
            // BuildRuleDefinition. An empty result is returned uncached, as in the other Select
            // methods.
            string key = "rules";
            List<RuleDefintion>? result = FromCache<List<RuleDefintion>>(key);
            if (!result.IsNullOrEmpty())
                return result;
            DataTable table = provider.SelectRules();
            if (table.IsNullOrEmpty())
                return new List<RuleDefintion>();
            result = table.AsEnumerable().Select(BuildRuleDefinition).ToList();
            ToCache(key, result);
            return result;
        }

        public List<RuleConfiguration> SelectProgramTriggerRuleConfigurations(int programId, int triggerId)
        {
            // The key holds both ids, so each program and trigger pair has its own cached list:
            // program 3 with trigger 7 gives trigger_rules(3,7). Rows map through
            // BuildRuleConfiguration.
            string key = WrapKey($"trigger_rules({programId},{triggerId})");
            List<RuleConfiguration>? result = FromCache<List<RuleConfiguration>>(key);
            if (!result.IsNullOrEmpty())
                return result;
            DataTable table = provider.SelectProgramTriggerRuleConfigurations(programId, triggerId);
            if (table.IsNullOrEmpty())
                return new List<RuleConfiguration>();
            result = table.AsEnumerable().Select(BuildRuleConfiguration).ToList();
            ToCache(key, result);
            return result;
        }

        public List<RuleConfiguration> SelectAllRulesWithConfiguration(int programId, int triggerId)
        {
            // The key prefix all_rules_with_config differs from trigger_rules, so the two queries
            // for the same program and trigger pair never share a cache entry, even though both
            // return RuleConfiguration lists.
            string key = WrapKey($"all_rules_with_config({programId},{triggerId})");
            List<RuleConfiguration>? result = FromCache<List<RuleConfiguration>>(key);
            if (!result.IsNullOrEmpty())
                return result;
            DataTable table = provider.SelectAllRulesWithConfiguration(programId, triggerId);
            if (table.IsNullOrEmpty())
                return new List<RuleConfiguration>();
            result = table.AsEnumerable().Select(BuildRuleConfiguration).ToList();
            ToCache(key, result);
            return result;
        }

        /// <summary>
        /// Declared internal, so only code in this assembly can call it.
        /// </summary>
        internal void RemoveRule(int programId, int triggerId, int ruleId)
        {
            // The whole cache is cleared before the delete and after it, as in the other write
            // methods.
            this._cache.ClearAll();
            this.provider.RemoveRule(programId, triggerId, ruleId);
            this._cache.ClearAll();
        }
    }
}
