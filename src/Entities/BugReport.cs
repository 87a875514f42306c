/*
 * Data holder for one bug report: the login and remote address it came from, the page, stack trace
 * and messages, the related quote, a BugReportStatusType status with resolver details, and an
 * optional image given by id or by raw bytes.
 */
using CysaRio.AgencyPortal.Logic.Enums;
using System;

namespace CysaRio.AgencyPortal.Logic.Entities
{
	public class BugReport
	{
		public int BugReportId { get; set; }
		public bool IsDeleted { get; set; }
		public DateTimeOffset DateAdded { get; set; }
		public DateTimeOffset LastModified { get; set; }

		public string? Login { get; set; }
		public string? RemoteAddress { get; set; }
		public string? PageUrl { get; set; }
		public string? StackTrace { get; set; }
		public string? DisplayMessage { get; set; }
		/// <summary>
		/// Non-nullable, so a report with no quote holds zero.
		/// </summary>
		public int QuoteId { get; set; }
		public string? QuoteState { get; set; }
		public string? UserMessage { get; set; }
		public string? UserEmail { get; set; }
		public BugReportStatusType BugStatus { get; set; }
		public string? ResolvedBy { get; set; }
		public DateTimeOffset? DateResolved { get; set; }
		public string? ResolverNotes { get; set; }
		public int? BugImageId { get; set; }
		public byte[]? ImageData { get; set; }
	}
}
