using CysaRio.Quoting.Framework.Entities;
using System;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	/// <summary>
	/// A rated quote as stored, with the request it came from and the rate it got.
	/// </summary>
	public class RatedQuoteResult
	{
		public Quote? Quote { get; set; }
		public DateTimeOffset DateAdded { get; set; }
		public string RequestId { get; set; } = string.Empty;
		public string FirstName { get; set; } = string.Empty;
		public string LastName { get; set; } = string.Empty;
		public string ProducerCode { get; set; } = string.Empty;
		public int ProgramId { get; set; }
		public decimal RateReturned { get; set; }
	}
}
