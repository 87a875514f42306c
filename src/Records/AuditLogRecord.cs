/*
 * Carries one audit log row: who changed which field of which entity and when, the old and new
 * values as strings, and the change type.
 */
namespace CysaRio.AgencyPortal.Logic.Records;
using System;

/// <summary>
/// Represents a database record.
/// </summary>
    public record AuditLogRecord
    {
        public long AuditLogId { get; set; }
        public int ChangedByUserId { get; set; }
        public string ChangedByUserName { get; set; }
        public DateTimeOffset ChangedDateTime { get; set; }
        public string EntityType { get; set; }
        public int EntityId { get; set; }
        public string FieldName { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }
        public string ChangeType { get; set; }
        public string IPAddress { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no transaction id.
        /// </summary>
        public Guid? TransactionId { get; set; }
    }
