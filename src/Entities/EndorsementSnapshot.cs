/*
 * Pairs a Quote, which may be null, with a request id and the time it was added.
 */
using CysaRio.Quoting.Framework.Entities;
using System;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	public class EndorsementSnapshot
	{
		public Quote? Quote { get; set; }
		public string RequestId { get; set; } = string.Empty;
		public DateTimeOffset DateAdded { get; set; }
	}
}
