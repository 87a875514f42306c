/*
 * Turns audit log query results from ReportsProvider into AuditLogRecord objects and plain string
 * lists. SearchAuditLog converts the date range to UTC and asks the provider for one page plus a
 * record count. It maps each row through BuildAuditLogRecord and derives the page count from that
 * record count. The two lookup methods each read a single column from a provider table and drop
 * blank values.
 */
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Records;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class ReportsPersistence: AbstractPersistence
    {
        protected readonly ReportsProvider provider;

        public ReportsPersistence(ReportsProvider provider): base(new NullCacheProvider())
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "Reports";

        /// <summary>
        /// Each column is copied only when it is present and non-null. A result set that lacks a
        /// column leaves that property at its default instead of throwing.
        /// </summary>
        private AuditLogRecord BuildAuditLogRecord(DataRow row)
        {
            AuditLogRecord record = new AuditLogRecord();
            if(!row.IsNullOrMissing("AuditLogId"))
                record.AuditLogId = row.Field<long>("AuditLogId");
            if (!row.IsNullOrMissing("ChangedByUserId"))
                record.ChangedByUserId = row.Field<int>("ChangedByUserId");
            if (!row.IsNullOrMissing("ChangedByUserName"))
                record.ChangedByUserName = row.Field<string?>("ChangedByUserName");
            if (!row.IsNullOrMissing("ChangedDateTime"))
                record.ChangedDateTime = row.Field<DateTimeOffset>("ChangedDateTime");
            if (!row.IsNullOrMissing("EntityType"))
                record.EntityType = row.Field<string?>("EntityType");
            if (!row.IsNullOrMissing("EntityId"))
                record.EntityId = row.Field<int>("EntityId");
            if (!row.IsNullOrMissing("FieldName"))
                record.FieldName = row.Field<string?>("FieldName");
            if (!row.IsNullOrMissing("OldValue"))
                record.OldValue = row.Field<string?>("OldValue");
            if (!row.IsNullOrMissing("NewValue"))
                record.NewValue = row.Field<string?>("NewValue");
            if (!row.IsNullOrMissing("ChangeType"))
                record.ChangeType = row.Field<string?>("ChangeType");
            if (!row.IsNullOrMissing("IPAddress"))
                record.IPAddress = row.Field<string?>("IPAddress");
            if (!row.IsNullOrMissing("TransactionId"))
                record.TransactionId = row.Field<Guid?>("TransactionId");
            return record;
        }

        public PageSet<AuditLogRecord> SearchAuditLog(DateTimeOffset startDate, DateTimeOffset endDate, int pageNumber, int pageSize, string? changedByUserName = null, string? entityType = null)
        {
            // Both bounds are converted to a zero UTC offset before the query, so callers may pass
            // times in any offset; the instant they name stays the same.
            startDate = startDate.ToUniversalTime();
            endDate = endDate.ToUniversalTime();
            // recordCount comes back through the out parameter and drives the page count below,
            // while the table holds only the rows returned for this call.
            DataTable table = provider.SearchAuditLog(startDate, endDate, out int recordCount, changedByUserName, entityType, pageNumber, pageSize);
            List<AuditLogRecord> records = table.IsNullOrEmpty() ? new List<AuditLogRecord>() : table.AsEnumerable().Select(BuildAuditLogRecord).ToList();
            // Rounds up so a partial last page counts: 45 records at page size 20 gives 45 / 20 =
            // 2.25, so 3 pages. A page size of zero or less gives 0 and avoids dividing by zero.
            int pageCount = pageSize > 0 ? (int)Math.Ceiling((double)recordCount / pageSize) : 0;
            return new PageSet<AuditLogRecord>
            {
                PageSize = pageSize,
                Page = pageNumber,
                PageCount = pageCount,
                RecordCount = recordCount,
                List = records
            };
        }

        /// <summary>
        /// Returns the EntityType column in table order, skipping null, empty and whitespace-only
        /// values. An empty or null table yields an empty list rather than null.
        /// </summary>
        public List<string> GetDistinctEntityTypes()
        {
            DataTable table = provider.GetEntityTypes();
            if(table.IsNullOrEmpty())
                return new List<string>();
            return table?.AsEnumerable()
                .Select(row => row.Field<string?>("EntityType"))
                .Where(val => !string.IsNullOrWhiteSpace(val))
                .ToList() ?? new List<string>();
        }

        /// <summary>
        /// Same shape as GetDistinctEntityTypes, but reads the ChangedByUserName column from the
        /// table that GetUsers returns.
        /// </summary>
        public List<string> GetDistinctUsers()
        {
            DataTable table = provider.GetUsers();
            if (table.IsNullOrEmpty())
                return new List<string>();
            return table?.AsEnumerable()
                .Select(row => row.Field<string?>("ChangedByUserName"))
                .Where(val => !string.IsNullOrWhiteSpace(val))
                .ToList() ?? new List<string>();
        }
    }
}
