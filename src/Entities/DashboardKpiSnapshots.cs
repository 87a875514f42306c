using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Agency KPI roll-up for one snapshot day.
/// </summary>
public class DashboardKpiSnapshot
{
	public int QuotesStarted { get; set; }
	public int QuotesCompleted { get; set; }
	public int PoliciesBound { get; set; }
	public decimal PremiumQuoted { get; set; }
	public decimal PremiumBound { get; set; }

	/// <summary>
	/// QuotesStarted % change vs the prior-day snapshot.
	/// </summary>
	public decimal? StartedDeltaPct { get; set; }
	/// <summary>
	/// Change values stay null when there is no prior snapshot to compare against.
	/// </summary>
	public decimal? BoundDeltaPct { get; set; }
	public decimal? PremiumQDeltaPct { get; set; }
	public decimal? PremiumBDeltaPct { get; set; }
	/// <summary>
	/// Measured in points rather than percent, unlike the other deltas.
	/// </summary>
	public decimal? BindRateDeltaPts { get; set; }
	public DateTime SnapshotDate { get; set; }
}

/// <summary>
/// One step in the quote funnel shown alongside <see cref="DashboardKpiSnapshot"/>.
/// </summary>
public class DashboardFunnelStep
{
	public int StepOrder { get; set; }
	public string StepName { get; set; } = string.Empty;
	public int StepCount { get; set; }
}

/// <summary>
/// One row of the coverage-mix breakdown. <see cref="PolicyPct"/> is the
/// share of <see cref="PolicyCount"/> across all coverages on the snapshot day.
/// </summary>
public class DashboardCoverageItem
{
	public string CoverageType { get; set; } = string.Empty;
	public int PolicyCount { get; set; }
	public decimal PremiumTotal { get; set; }
	/// <summary>
	/// Example: with 30 policies out of 120 across all coverages, the share is 25.
	/// </summary>
	public decimal PolicyPct { get; set; }
}

/// <summary>
/// Premium averages of the bound policies on a snapshot day.
/// </summary>
public class DashboardAvgPremium
{
	public decimal PremiumBound { get; set; }
	public int PoliciesBound { get; set; }
	public decimal AvgPremiumBound { get; set; }
	/// <summary>
	/// Average minutes between quote creation and bind; null when it could not be measured.
	/// </summary>
	public decimal? AvgMinutesToBind { get; set; }
	public DateTime SnapshotDate { get; set; }
}
