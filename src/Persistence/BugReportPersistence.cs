/*
 * Saves, pages, updates and reads bug reports through BugReportProvider, building BugReport
 * entities from the returned rows. The base gets a NullCacheProvider and no method calls the
 * cache, so every read reaches the provider. Row fields go through BuildBugReport, which skips
 * absent or null columns. The image bytes travel separately: SaveNewBugReport sends them with the
 * insert, and GetBugReport fetches them with a second call after the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class BugReportPersistence : AbstractPersistence
    {
        private readonly BugReportProvider provider;

        public BugReportPersistence(BugReportProvider provider) : base(new NullCacheProvider())
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "BugReports";

        /// <summary>
        /// Columns are copied only when present and non-null. ImageData is never read here, so
        /// paged results carry no image bytes.
        /// </summary>
        private BugReport BuildBugReport(DataRow row)
        {
            BugReport bugReport = new BugReport();
            if (!row.IsNullOrMissing("BugReportId")) bugReport.BugReportId = row.Field<int>("BugReportId");
            if (!row.IsNullOrMissing("DateAdded")) bugReport.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified")) bugReport.LastModified = row.Field<DateTimeOffset>("LastModified");
            if (!row.IsNullOrMissing("Login")) bugReport.Login = row.Field<string>("Login");
            if (!row.IsNullOrMissing("RemoteAddress")) bugReport.RemoteAddress = row.Field<string>("RemoteAddress");
            if (!row.IsNullOrMissing("PageUrl")) bugReport.PageUrl = row.Field<string>("PageUrl");
            if (!row.IsNullOrMissing("StackTrace")) bugReport.StackTrace = row.Field<string>("StackTrace");
            if (!row.IsNullOrMissing("DisplayMessage")) bugReport.DisplayMessage = row.Field<string>("DisplayMessage");
            if (!row.IsNullOrMissing("QuoteId")) bugReport.QuoteId = row.Field<int>("QuoteId");
            if (!row.IsNullOrMissing("QuoteState")) bugReport.QuoteState = row.Field<string>("QuoteState");
            if (!row.IsNullOrMissing("UserMessage")) bugReport.UserMessage = row.Field<string>("UserMessage");
            if (!row.IsNullOrMissing("UserEmail")) bugReport.UserEmail = row.Field<string>("UserEmail");
            // The stored int is cast straight to BugReportStatusType; C# enum casts do not check
            // the value, so an unknown number passes through as an undefined member.
            if (!row.IsNullOrMissing("BugStatus")) bugReport.BugStatus = (Enums.BugReportStatusType)row.Field<int>("BugStatus");
            if (!row.IsNullOrMissing("ResolvedBy")) bugReport.ResolvedBy = row.Field<string>("ResolvedBy");
            if (!row.IsNullOrMissing("DateResolved")) bugReport.DateResolved = row.Field<DateTimeOffset?>("DateResolved");
            if (!row.IsNullOrMissing("ResolverNotes")) bugReport.ResolverNotes = row.Field<string>("ResolverNotes");
            return bugReport;
        }

        public int SaveNewBugReport(BugReport bugReport)
        {
            return provider.InsertBugReport(
                bugReport.Login ?? string.Empty, bugReport.RemoteAddress ?? string.Empty,
                bugReport.PageUrl ?? string.Empty, bugReport.StackTrace ?? string.Empty,
                bugReport.DisplayMessage ?? string.Empty, bugReport.QuoteId,
                bugReport.QuoteState ?? string.Empty, bugReport.UserMessage ?? string.Empty,
                bugReport.UserEmail ?? string.Empty, (int)bugReport.BugStatus, bugReport.ImageData);
        }

        public PageSet<BugReport> PageBugReports(int pageNumber, int pageSize, string login = null, DateTimeOffset? startDate = null, DateTimeOffset? endDate = null)
        {
            // Both bounds are shifted to UTC before the query; 09:00 at +02:00 becomes 07:00 at
            // +00:00, the same instant.
            if (startDate.HasValue) startDate = startDate.Value.ToUniversalTime();
            if (endDate.HasValue) endDate = endDate.Value.ToUniversalTime();

            // The provider takes pageSize before pageNumber, the reverse of this method's
            // parameters; the full match count comes back through totalRecords.
            DataTable results = provider.PageBugReports(pageSize, pageNumber, out int totalRecords, login, startDate, endDate);
            List<BugReport> list = results.IsNullOrEmpty() ? new List<BugReport>() : results.AsEnumerable().Select(BuildBugReport).ToList();
            // Rounds up, e.g. 45 records at 20 per page gives 3 pages; a pageSize of zero or less
            // gives 0 pages instead of dividing by zero.
            int pageCount = pageSize > 0 ? (int)Math.Ceiling((double)totalRecords / pageSize) : 0;
            return new PageSet<BugReport>
            { PageSize = pageSize, Page = pageNumber, PageCount = pageCount, RecordCount = totalRecords, List = list };
        }

        public void MarkBugAsSpam(int bugReportId, bool isSpam, string resolver)
        {
            // true is sent as status 1 and false as 0, together with the resolver.
            int status = isSpam ? 1 : 0;
            provider.MarkBugAsSpam(bugReportId, status, resolver);
        }

        public void UpdateBugReport(BugReport bugReport)
        {
            // Only the resolver, notes and status are written; other fields on the entity,
            // DateResolved included, are not sent.
            provider.UpdateBugReport(bugReport.BugReportId, bugReport.ResolvedBy, bugReport.ResolverNotes, (int)bugReport.BugStatus);
        }

        public byte[] GetBugImage(int bugReportId)
        {
            return provider.GetBugImage(bugReportId);
        }

        public BugReport GetBugReport(int bugReportId)
        {
            DataTable dt = provider.SelectBugReport(bugReportId);
            // A missing report returns null before the image call, so no second query is made.
            if (dt.IsNullOrEmpty()) return null;
            BugReport bugReport = BuildBugReport(dt.Rows[0]);
            // The image comes from a separate provider call, so each found report costs two
            // provider calls.
            bugReport.ImageData = GetBugImage(bugReportId);
            return bugReport;
        }
    }
}
