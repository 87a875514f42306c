using System;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Cross-company KPI roll-up for one snapshot day.
/// </summary>
public class CompanyKpiSnapshot
{
	public int QuotesStarted { get; set; }
	public int PoliciesBound { get; set; }
	public decimal PremiumBound { get; set; }
	/// <summary>
	/// Bind rate is stored as a decimal value rather than computed from the counts on this row.
	/// </summary>
	public decimal BindRate { get; set; }
	public decimal? StartedDeltaPct { get; set; }
	public decimal? BoundDeltaPct { get; set; }
	public decimal? PremiumBDeltaPct { get; set; }
	/// <summary>
	/// The bind-rate change is held as points while the other changes are held as percentages.
	/// </summary>
	public decimal? BindRateDeltaPts { get; set; }
	public DateTime SnapshotDate { get; set; }
}

/// <summary>One agency row in the company comparison.</summary>
public class CompanyAgencyRow
{
	public int AgencyId { get; set; }
	public string AgencyName { get; set; } = string.Empty;
	public int OfficeCount { get; set; }
	public int QuotesStarted { get; set; }
	public int PoliciesBound { get; set; }
	public decimal PremiumBound { get; set; }
	/// <summary>
	/// Counts for successive periods, kept in list order for the trend display.
	/// </summary>
	public List<int> Trend { get; set; } = [];
}

/// <summary>One step in the cross-agency funnel.</summary>
public class CompanyFunnelStep
{
	/// <summary>
	/// Defines the funnel's display order; steps are ordered by StepOrder and not by StepCount.
	/// </summary>
	public int StepOrder { get; set; }
	public string StepName { get; set; } = string.Empty;
	public int StepCount { get; set; }
}

/// <summary>One row of the bind-rate-by-program table.</summary>
public class CompanyProgramRow
{
	public int ProgramId { get; set; }
	public string ProgramName { get; set; } = string.Empty;
	public int QuotesStarted { get; set; }
	public int PoliciesBound { get; set; }
	public decimal BindRate { get; set; }
}

/// <summary>Live hourly KPI strip.</summary>
public class CompanyLiveStrip
{
	public int BridgedThisHour { get; set; }
	public int BoundThisHour { get; set; }
	/// <summary>
	/// Hourly averages that the current-hour counts can be compared against.
	/// </summary>
	public int BridgedHourlyAvg { get; set; }
	public int BoundHourlyAvg { get; set; }
	/// <summary>
	/// Null when there has been no bind to report.
	/// </summary>
	public DateTimeOffset? LastBindAt { get; set; }
	public DateTimeOffset RefreshedAt { get; set; }
}

/// <summary>
/// Quote and policy counts for one zip code.
/// </summary>
public class CompanyZipCodeRow
{
	public string PostalCode { get; set; } = string.Empty;
	public string? City { get; set; }
	public string? StateCode { get; set; }
	/// <summary>
	/// Coordinates are nullable for zip codes that have no location data.
	/// </summary>
	public decimal? Latitude { get; set; }
	public decimal? Longitude { get; set; }
	public int QuotesStarted { get; set; }
	public int PoliciesBound { get; set; }
}
