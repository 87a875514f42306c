/*
 * Stores and reads audit trail entries by passing them to AuditProvider's stored-procedure calls.
 * Saving spreads one entry's fields into a single insert call. Selecting converts the date bounds
 * to UTC, calls the provider, then maps each returned DataRow to an AuditLogEntry through
 * BuildAuditLogEntry. The only state kept is the provider handed to the constructor.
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
    /// <summary>
    /// Audit trail storage; it is built with a null cache provider, so nothing here is ever cached.
    /// </summary>
    public class AuditPersistence : AbstractPersistence
    {
        private readonly AuditProvider provider;

        public AuditPersistence(AuditProvider provider) : base(new NullCacheProvider())
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "Audit";

        /// <summary>
        /// Each property is set only after the IsNullOrMissing check on its column passes. A column
        /// that is absent or holds DBNull therefore leaves the property at its default instead of
        /// reaching Field&lt;T&gt;, which throws on DBNull for non-nullable types such as long or
        /// int.
        /// </summary>
        private AuditLogEntry BuildAuditLogEntry(DataRow row)
        {
            AuditLogEntry entry = new AuditLogEntry();
            if (!row.IsNullOrMissing("AuditLogId")) entry.AuditLogId = row.Field<long>("AuditLogId");
            if (!row.IsNullOrMissing("ChangedByUserId")) entry.ChangedByUserId = row.Field<int>("ChangedByUserId");
            if (!row.IsNullOrMissing("ChangedByUserName")) entry.ChangedByUserName = row.Field<string>("ChangedByUserName");
            if (!row.IsNullOrMissing("ChangedDateTime")) entry.ChangedDateTime = row.Field<DateTimeOffset>("ChangedDateTime");
            if (!row.IsNullOrMissing("EntityType")) entry.EntityType = row.Field<string>("EntityType");
            if (!row.IsNullOrMissing("EntityId")) entry.EntityId = row.Field<int>("EntityId");
            if (!row.IsNullOrMissing("FieldName")) entry.FieldName = row.Field<string>("FieldName");
            if (!row.IsNullOrMissing("ChangeType")) entry.ChangeType = row.Field<string>("ChangeType");
            if (!row.IsNullOrMissing("OldValue")) entry.OldValue = row.Field<string>("OldValue");
            if (!row.IsNullOrMissing("NewValue")) entry.NewValue = row.Field<string>("NewValue");
            if (!row.IsNullOrMissing("IPAddress")) entry.IPAddress = row.Field<string>("IPAddress");
            if (!row.IsNullOrMissing("TransactionId")) entry.TransactionId = row.Field<Guid?>("TransactionId");
            return entry;
        }

        /// <summary>
        /// AuditLogId is neither sent nor set afterward, so the entry keeps whatever id it had.
        /// ChangedDateTime is passed with its own offset, unlike the select bounds, which are
        /// converted to UTC.
        /// </summary>
        public void SaveAuditLogEntry(AuditLogEntry entry)
        {
            provider.InsertAuditLog(entry.ChangedByUserId, entry.ChangedByUserName, entry.ChangedDateTime,
                entry.EntityType, entry.EntityId, entry.FieldName, entry.ChangeType, entry.OldValue, entry.NewValue,
                entry.IPAddress, entry.TransactionId);
        }

        /// <summary>
        /// Entries newest first; each null filter is skipped. Date bounds are converted to UTC.
        /// Never null.
        /// </summary>
        public List<AuditLogEntry> SelectAuditLog(string entityType = null, int? entityId = null, int? userId = null,
            Guid? transactionId = null, DateTimeOffset? from = null, DateTimeOffset? to = null, int? count = null)
        {
            // ToUniversalTime keeps the instant and changes only the offset: a bound of 10:00
            // +02:00 becomes 08:00 +00:00. A null bound stays null through the ?. operator.
            DataTable table = provider.SelectAuditLog(entityType, entityId, userId, transactionId,
                from?.ToUniversalTime(), to?.ToUniversalTime(), count);
            // Select calls BuildAuditLogEntry once per row, and the list keeps the order in which
            // the procedure returned the rows.
            return table.IsNullOrEmpty() ? new List<AuditLogEntry>() : table.AsEnumerable().Select(BuildAuditLogEntry).ToList();
        }
    }
}
