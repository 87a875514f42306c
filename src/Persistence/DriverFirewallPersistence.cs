using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
	using CysaRio.Helpers.PortalLogic.Persistence;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	/// <summary>
	/// Manages the driver firewall rules. The full rule list is cached under one key, and every
	/// write clears the whole region so the next read reloads it.
	/// </summary>
	public class DriverFirewallPersistence : AbstractPersistence
	{
		/// <summary>
		/// Holds onto the Provider so it can be reused across functions
		/// </summary>
		private readonly DriverFirewallRuleProvider ruleProvider;
		public DriverFirewallPersistence(ICacheProvider cache, DriverFirewallRuleProvider provider) : base(cache)
		{
			this.ruleProvider = provider;
		}

		protected override string CacheRegion => nameof(DriverFirewallPersistence);

		#region Mapping

		/// <summary>
		/// ExpirenceStart is spelled that way in both the column and the property, so renaming
		/// either one alone silently leaves the value unset.
		/// </summary>
		private DriverFirewallRule BuildDriverFirewallRule(DataRow row)
		{
			DriverFirewallRule result = new DriverFirewallRule();
			if (!row.IsNullOrMissing("FirewallRuleId"))
				result.FirewallRuleId = row.Field<int>("FirewallRuleId");

			if (!row.IsNullOrMissing("ProgramId"))
				result.ProgramId = row.Field<int>("ProgramId");

			if (!row.IsNullOrMissing("RuleName"))
				result.RuleName = row.Field<string?>("RuleName");

			if (!row.IsNullOrMissing("Priority"))
				result.Priority = row.Field<int>("Priority");

			if (!row.IsNullOrMissing("IsEnabled"))
				result.IsEnabled = row.Field<bool>("IsEnabled");

			if (!row.IsNullOrMissing("AllDrivers"))
				result.AllDrivers = row.Field<bool>("AllDrivers");

			if (!row.IsNullOrMissing("LicenseStatusId"))
				result.LicenseStatusId = row.Field<int>("LicenseStatusId");

			if (!row.IsNullOrMissing("AgeStart"))
				result.AgeStart = row.Field<int>("AgeStart");

			if (!row.IsNullOrMissing("AgeEnd"))
				result.AgeEnd = row.Field<int>("AgeEnd");

			if (!row.IsNullOrMissing("ExpirenceStart"))
				result.ExpirenceStart = row.Field<int>("ExpirenceStart");

			if (!row.IsNullOrMissing("ExperienceEnd"))
				result.ExperienceEnd = row.Field<int>("ExperienceEnd");

			if (!row.IsNullOrMissing("PointsStart"))
				result.PointsStart = row.Field<int>("PointsStart");

			if (!row.IsNullOrMissing("PointsEnd"))
				result.PointsEnd = row.Field<int>("PointsEnd");

			if (!row.IsNullOrMissing("AllowLiability"))
				result.AllowLiability = row.Field<bool>("AllowLiability");

			if (!row.IsNullOrMissing("AllowPhysicalDamage"))
				result.AllowPhysicalDamage = row.Field<bool>("AllowPhysicalDamage");

			if (!row.IsNullOrMissing("County"))
				result.County = row.Field<string?>("County");

			if (!row.IsNullOrMissing("DateAdded"))
				result.DateAdded = row.Field<DateTimeOffset>("DateAdded");

			if (!row.IsNullOrMissing("LastModified"))
				result.LastModified = row.Field<DateTimeOffset>("LastModified");

			if (!row.IsNullOrMissing("IsDeleted"))
				result.IsDeleted = row.Field<bool>("IsDeleted");

			return result;
		}
		#endregion

		/// <summary>
		/// The key has no parameters, so one cached list serves all programs. Deleted or disabled
		/// rows are kept as returned, with their IsDeleted and IsEnabled flags, and are not
		/// filtered out here.
		/// </summary>
		public List<DriverFirewallRule> SelectAllRules()
		{
			string cacheKey = $"{nameof(SelectAllRules)}()";

			List<DriverFirewallRule> result = FromCache<List<DriverFirewallRule>>(cacheKey);
			if (result != null)
				return result;

			DataTable dataTable = this.ruleProvider.SelectAllDriverFirewallRules();
			// An empty table is not cached, so the first rule inserted afterwards is seen without
			// waiting for an invalidation.
			if (dataTable.IsNullOrEmpty())
				return new List<DriverFirewallRule>();

			result = dataTable.AsEnumerable()
				.Select(X => BuildDriverFirewallRule(X))
				.ToList();
			ToCache(cacheKey, result);

			return result;
		}

		/// <summary>
		/// Inserts a driver-firewall rule and returns its new FirewallRuleId.
		/// </summary>
		public int InsertFirewallRule(DriverFirewallRule rule)
		{
			// The cache is cleared before the provider call, so even if the insert fails the next
			// read comes from the database, and again after it, so a read that ran during the
			// insert does not keep the old list.
			RemoveAll();

			// A null RuleName or County is sent as an empty string, so the stored value can never
			// be null through this path.
			int id = this.ruleProvider.InsertDriverFirewallRule(rule.ProgramId, rule.RuleName ?? string.Empty, rule.Priority,
				rule.IsEnabled, rule.AllDrivers, rule.LicenseStatusId, rule.AgeStart, rule.AgeEnd, rule.ExpirenceStart,
				rule.ExperienceEnd, rule.PointsStart, rule.PointsEnd, rule.AllowLiability, rule.AllowPhysicalDamage,
				rule.County ?? string.Empty);
			RemoveAll();

			// The new id is written back onto the passed rule, so the caller's object can go
			// straight into an update.
			rule.FirewallRuleId = id;
			return id;
		}

		/// <summary>
		/// Updates a driver-firewall rule in place (its FirewallRuleId must be set).
		/// </summary>
		public void UpdateFirewallRule(DriverFirewallRule rule)
		{
			// Deleting goes through this update with IsDeleted set, so it invalidates the cached
			// list in the same way, before the write and after it.
			RemoveAll();

			this.ruleProvider.UpdateDriverFirewallRule(rule.FirewallRuleId, rule.ProgramId, rule.RuleName ?? string.Empty, rule.Priority,
				rule.IsEnabled, rule.AllDrivers, rule.LicenseStatusId, rule.AgeStart, rule.AgeEnd, rule.ExpirenceStart,
				rule.ExperienceEnd, rule.PointsStart, rule.PointsEnd, rule.AllowLiability, rule.AllowPhysicalDamage,
				rule.County ?? string.Empty, rule.IsDeleted);
			RemoveAll();
		}
	}
}
