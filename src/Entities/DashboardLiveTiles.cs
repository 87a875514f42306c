using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// A quote that was started but not completed.
/// </summary>
public class DashboardAbandonedQuote
{
	public int QuoteId { get; set; }
	public string ClientName { get; set; } = string.Empty;
	public decimal? EstimatedPremium { get; set; }
	public string? VehicleDescription { get; set; }
	public DateTimeOffset AbandonedAt { get; set; }
	/// <summary>
	/// A precomputed age in minutes as of LastRefreshed; it is not recalculated live.
	/// </summary>
	public int MinutesAbandoned { get; set; }
	public DateTimeOffset LastRefreshed { get; set; }
}

/// <summary>
/// A quote whose e-signature has been sent but not yet completed.
/// </summary>
public class DashboardPendingEsig
{
	public int QuoteId { get; set; }
	public string ClientName { get; set; } = string.Empty;
	public string? PolicyNumber { get; set; }
	public decimal? AnnualPremium { get; set; }
	public string? Carrier { get; set; }
	public string? VehicleDescription { get; set; }
	public DateTimeOffset EsigSentAt { get; set; }
	/// <summary>
	/// Like MinutesAbandoned, this is valid only as of LastRefreshed.
	/// </summary>
	public int MinutesPending { get; set; }
	public DateTimeOffset LastRefreshed { get; set; }
}
