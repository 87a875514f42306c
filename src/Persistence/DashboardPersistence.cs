/*
 * Turns the agency dashboard's DataTables from DashboardProvider into entity objects for one
 * producer code. The four snapshot reads share one pattern. Each builds a key from the method
 * name, producer code, period type and today's UTC date as yyyyMMdd, and returns what FromCache
 * gives when it is non-null. Otherwise it queries the provider, maps the rows with the matching
 * Build method and hands the result to ToCache. Because the date is in the key, a new UTC day
 * yields a new key and the next call reaches the provider again. The two action-queue reads bypass
 * the cache and map every row on each call.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
	public class DashboardPersistence : AbstractPersistence
	{
		/// <summary>
		/// Source of every DataTable read here; it is set once in the constructor and never
		/// replaced.
		/// </summary>
		private readonly DashboardProvider provider;

		public DashboardPersistence(ICacheProvider cache, DashboardProvider provider) : base(cache)
		{
			this.provider = provider;
		}

		protected override string CacheRegion => nameof(DashboardPersistence);

		#region Mapping

		/// <summary>
		/// Each column is copied only when the row has it and it isn't DBNull, so a missing or null
		/// column leaves that property at the entity's own initial value instead of throwing.
		/// Field&lt;T&gt; unboxes, so the column's stored type must match T exactly; a bigint
		/// QuotesStarted read as int would throw InvalidCastException.
		/// </summary>
		private DashboardKpiSnapshot BuildKpiSnapshot(DataRow row)
		{
			DashboardKpiSnapshot result = new DashboardKpiSnapshot();
			if (!row.IsNullOrMissing("QuotesStarted"))
				result.QuotesStarted = row.Field<int>("QuotesStarted");
				
			if (!row.IsNullOrMissing("QuotesCompleted"))
				result.QuotesCompleted = row.Field<int>("QuotesCompleted");
				
			if (!row.IsNullOrMissing("PoliciesBound"))
				result.PoliciesBound = row.Field<int>("PoliciesBound");
				
			if (!row.IsNullOrMissing("PremiumQuoted"))
				result.PremiumQuoted = row.Field<decimal>("PremiumQuoted");
				
			if (!row.IsNullOrMissing("PremiumBound"))
				result.PremiumBound = row.Field<decimal>("PremiumBound");
				
			// The delta columns are read as decimal?; after the guard above, the value passed on
			// is never null.
			if (!row.IsNullOrMissing("StartedDeltaPct"))
				result.StartedDeltaPct = row.Field<decimal?>("StartedDeltaPct");
				
			if (!row.IsNullOrMissing("BoundDeltaPct"))
				result.BoundDeltaPct = row.Field<decimal?>("BoundDeltaPct");
				
			if (!row.IsNullOrMissing("PremiumQDeltaPct"))
				result.PremiumQDeltaPct = row.Field<decimal?>("PremiumQDeltaPct");
				
			if (!row.IsNullOrMissing("PremiumBDeltaPct"))
				result.PremiumBDeltaPct = row.Field<decimal?>("PremiumBDeltaPct");
				
			if (!row.IsNullOrMissing("BindRateDeltaPts"))
				result.BindRateDeltaPts = row.Field<decimal?>("BindRateDeltaPts");
				
			if (!row.IsNullOrMissing("SnapshotDate"))
				result.SnapshotDate = row.Field<DateTime>("SnapshotDate");
				
			return result;
		}

		/// <summary>
		/// Maps one funnel row; StepOrder is copied as a number, but nothing in this class sorts by
		/// it, so list order is the provider's row order.
		/// </summary>
		private DashboardFunnelStep BuildFunnelStep(DataRow row)
		{
			DashboardFunnelStep result = new DashboardFunnelStep();
			if (!row.IsNullOrMissing("StepOrder"))
				result.StepOrder = row.Field<int>("StepOrder");
				
			if (!row.IsNullOrMissing("StepName"))
				result.StepName = row.Field<string>("StepName") ?? string.Empty;
				
			if (!row.IsNullOrMissing("StepCount"))
				result.StepCount = row.Field<int>("StepCount");
				
			return result;
		}

		/// <summary>
		/// Maps the single average-premium row; AvgMinutesToBind is the only nullable column read,
		/// and the others need exact int, decimal or DateTime column types.
		/// </summary>
		private DashboardAvgPremium BuildAvgPremium(DataRow row)
		{
			DashboardAvgPremium result = new DashboardAvgPremium();
			if (!row.IsNullOrMissing("PremiumBound"))
				result.PremiumBound = row.Field<decimal>("PremiumBound");
				
			if (!row.IsNullOrMissing("PoliciesBound"))
				result.PoliciesBound = row.Field<int>("PoliciesBound");
				
			if (!row.IsNullOrMissing("AvgPremiumBound"))
				result.AvgPremiumBound = row.Field<decimal>("AvgPremiumBound");
				
			if (!row.IsNullOrMissing("AvgMinutesToBind"))
				result.AvgMinutesToBind = row.Field<decimal?>("AvgMinutesToBind");
				
			if (!row.IsNullOrMissing("SnapshotDate"))
				result.SnapshotDate = row.Field<DateTime>("SnapshotDate");
				
			return result;
		}

		/// <summary>
		/// Maps one coverage-mix row; CoverageType falls back to an empty string, and PolicyPct is
		/// taken as stored, with no scaling or rounding here.
		/// </summary>
		private DashboardCoverageItem BuildCoverageItem(DataRow row)
		{
			DashboardCoverageItem result = new DashboardCoverageItem();
			if (!row.IsNullOrMissing("CoverageType"))
				result.CoverageType = row.Field<string>("CoverageType") ?? string.Empty;
				
			if (!row.IsNullOrMissing("PolicyCount"))
				result.PolicyCount = row.Field<int>("PolicyCount");
				
			if (!row.IsNullOrMissing("PremiumTotal"))
				result.PremiumTotal = row.Field<decimal>("PremiumTotal");
				
			if (!row.IsNullOrMissing("PolicyPct"))
				result.PolicyPct = row.Field<decimal>("PolicyPct");
				
			return result;
		}

		/// <summary>
		/// Maps one abandoned-quote row; AbandonedAt and LastRefreshed are read as DateTimeOffset,
		/// so those columns must hold DateTimeOffset values, not DateTime, or Field throws
		/// InvalidCastException.
		/// </summary>
		private DashboardAbandonedQuote BuildAbandonedQuote(DataRow row)
		{
			DashboardAbandonedQuote result = new DashboardAbandonedQuote();
			if (!row.IsNullOrMissing("QuoteId"))
				result.QuoteId = row.Field<int>("QuoteId");
				
			if (!row.IsNullOrMissing("ClientName"))
				result.ClientName = row.Field<string>("ClientName") ?? string.Empty;
				
			if (!row.IsNullOrMissing("EstimatedPremium"))
				result.EstimatedPremium = row.Field<decimal?>("EstimatedPremium");
				
			if (!row.IsNullOrMissing("VehicleDescription"))
				result.VehicleDescription = row.Field<string>("VehicleDescription");
				
			if (!row.IsNullOrMissing("AbandonedAt"))
				result.AbandonedAt = row.Field<DateTimeOffset>("AbandonedAt");
				
			if (!row.IsNullOrMissing("MinutesAbandoned"))
				result.MinutesAbandoned = row.Field<int>("MinutesAbandoned");
				
			if (!row.IsNullOrMissing("LastRefreshed"))
				result.LastRefreshed = row.Field<DateTimeOffset>("LastRefreshed");
				
			return result;
		}

		/// <summary>
		/// Maps one pending e-signature row the same way; PolicyNumber, Carrier and
		/// VehicleDescription are taken without the empty-string fallback that ClientName gets.
		/// </summary>
		private DashboardPendingEsig BuildPendingEsig(DataRow row)
		{
			DashboardPendingEsig result = new DashboardPendingEsig();
			if (!row.IsNullOrMissing("QuoteId"))
				result.QuoteId = row.Field<int>("QuoteId");
				
			if (!row.IsNullOrMissing("PolicyNumber"))
				result.PolicyNumber = row.Field<string>("PolicyNumber");
				
			if (!row.IsNullOrMissing("ClientName"))
				result.ClientName = row.Field<string>("ClientName") ?? string.Empty;
				
			if (!row.IsNullOrMissing("AnnualPremium"))
				result.AnnualPremium = row.Field<decimal?>("AnnualPremium");
				
			if (!row.IsNullOrMissing("Carrier"))
				result.Carrier = row.Field<string>("Carrier");
				
			if (!row.IsNullOrMissing("VehicleDescription"))
				result.VehicleDescription = row.Field<string>("VehicleDescription");
				
			if (!row.IsNullOrMissing("EsigSentAt"))
				result.EsigSentAt = row.Field<DateTimeOffset>("EsigSentAt");
				
			if (!row.IsNullOrMissing("MinutesPending"))
				result.MinutesPending = row.Field<int>("MinutesPending");
				
			if (!row.IsNullOrMissing("LastRefreshed"))
				result.LastRefreshed = row.Field<DateTimeOffset>("LastRefreshed");
				
			return result;
		}

		#endregion

		#region Access Methods

		public DashboardKpiSnapshot GetKpiSnapshot(string producerCode, string periodType)
		{
			// The key ties the cached value to one producer, period type and UTC day; for producer
			// A1 and period MTD it reads GetKpiSnapshot(A1,MTD,yyyyMMdd) with the day filled in,
			// so yesterday's entry is never matched today.
			string cacheKey = $"{nameof(GetKpiSnapshot)}({producerCode},{periodType},{DateTime.UtcNow:yyyyMMdd})";

			DashboardKpiSnapshot result = FromCache<DashboardKpiSnapshot>(cacheKey);
			if (result != null)
				return result;

			System.Data.DataTable dataTable = this.provider.GetKpiSnapshot(producerCode, periodType);
			// An empty or null table returns null without calling ToCache, so later calls for the
			// same key query the provider again until a row comes back.
			if (dataTable.IsNullOrEmpty())
				return null;

			// Only the first row is mapped; any further rows in the table are ignored.
			result = this.BuildKpiSnapshot(dataTable.Rows[0]);
			ToCache(cacheKey, result);

			return result;
		}

		public List<DashboardFunnelStep> GetFunnelSnapshot(string producerCode, string periodType)
		{
			string cacheKey = $"{nameof(GetFunnelSnapshot)}({producerCode},{periodType},{DateTime.UtcNow:yyyyMMdd})";

			List<DashboardFunnelStep> result = FromCache<List<DashboardFunnelStep>>(cacheKey);
			if (result != null)
				return result;

			System.Data.DataTable dataTable = this.provider.GetFunnelSnapshot(producerCode, periodType);
			// The empty list is returned uncached, so callers get a non-null list and the next
			// call retries the provider.
			if (dataTable.IsNullOrEmpty())
				return new List<DashboardFunnelStep>();

			result = dataTable.AsEnumerable()
				.Select(BuildFunnelStep)
				.ToList();
			ToCache(cacheKey, result);

			return result;
		}

		public DashboardAvgPremium GetAvgPremium(string producerCode, string periodType)
		{
			string cacheKey = $"{nameof(GetAvgPremium)}({producerCode},{periodType},{DateTime.UtcNow:yyyyMMdd})";

			DashboardAvgPremium result = FromCache<DashboardAvgPremium>(cacheKey);
			if (result != null)
				return result;

			System.Data.DataTable dataTable = this.provider.GetAveragePremiumSnapshot(producerCode, periodType);
			if (dataTable.IsNullOrEmpty())
				return null;

			// As with the KPI snapshot, only the first row is mapped and an empty table gives an
			// uncached null.
			result = this.BuildAvgPremium(dataTable.Rows[0]);
			ToCache(cacheKey, result);

			return result;
		}

		public List<DashboardCoverageItem> GetCoverageMix(string producerCode, string periodType)
		{
			string cacheKey = $"{nameof(GetCoverageMix)}({producerCode},{periodType},{DateTime.UtcNow:yyyyMMdd})";

			List<DashboardCoverageItem> result = FromCache<List<DashboardCoverageItem>>(cacheKey);
			if (result != null)
				return result;

			System.Data.DataTable dataTable = this.provider.GetCoverageMixSnapshot(producerCode, periodType);
			if (dataTable.IsNullOrEmpty())
				return new List<DashboardCoverageItem>();

			// Every row becomes one coverage item, kept in the provider's row order.
			result = dataTable.AsEnumerable()
				.Select(BuildCoverageItem)
				.ToList();
			ToCache(cacheKey, result);

			return result;
		}

		// Action queues: genuinely point-in-time, so deliberately NOT cached;
		// a personal to-do list must not be served stale.
		public List<DashboardAbandonedQuote> GetAbandonedQuotes(string producerCode)
		{
			System.Data.DataTable dataTable = this.provider.GetAbandonedQuotes(producerCode);
			if (dataTable.IsNullOrEmpty())
				return new List<DashboardAbandonedQuote>();

			return dataTable.AsEnumerable()
				.Select(BuildAbandonedQuote)
				.ToList();
		}

		public List<DashboardPendingEsig> GetPendingESignatures(string producerCode)
		{
			System.Data.DataTable dataTable = this.provider.GetPendingESignatures(producerCode);
			if (dataTable.IsNullOrEmpty())
				return new List<DashboardPendingEsig>();

			return dataTable.AsEnumerable()
				.Select(BuildPendingEsig)
				.ToList();
		}
		
		#endregion
	}
}
