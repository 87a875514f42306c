using System;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	/// <summary>
	/// One step of a quote's workflow under its request id, with its status and attempts.
	/// </summary>
	public class QuoteWorkflowStep
	{
		public int Id { get; set; }
		public string RequestId { get; set; } = string.Empty;
		public string StepId { get; set; } = string.Empty;
		public string Status { get; set; } = string.Empty;
		public DateTimeOffset? StartedAt { get; set; }
		public DateTimeOffset? CompletedAt { get; set; }
		public string? ErrorMessage { get; set; }
		public int AttemptCount { get; set; }
	}
}
