using CysaRio.AgencyPortal.Logic.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CysaRio.AgencyPortal.Logic.Services
{
    /// <summary>
    /// Contract for recording field-level changes and reading them back by entity, user, type, date
    /// range or transaction.
    /// </summary>
    public interface IAuditService
    {
        /// <summary>
        /// Detects changes between original and modified entities
        /// </summary>
        List<FieldChange> DetectChanges<T>(T originalEntity, T modifiedEntity) where T : class;

        /// <summary>
        /// Logs a single audit entry
        /// </summary>
        Task LogAuditAsync(AuditLogEntry auditEntry);

        /// <summary>
        /// Logs multiple audit entries in a batch
        /// </summary>
        Task LogAuditBatchAsync(IEnumerable<AuditLogEntry> auditEntries);

        /// <summary>
        /// Gets audit history for a specific entity
        /// </summary>
        Task<List<AuditLogEntry>> GetAuditHistoryAsync(string entityType, int entityId);

        /// <summary>
        /// Gets audit history for changes made by a specific user
        /// </summary>
        Task<List<AuditLogEntry>> GetUserActivityAsync(int userId, System.DateTimeOffset? from = null, System.DateTimeOffset? to = null);

        /// <summary>
        /// Gets audit history for a specific entity type within a date range
        /// </summary>
        Task<List<AuditLogEntry>> GetChangesByEntityTypeAsync(string entityType, System.DateTimeOffset? from = null, System.DateTimeOffset? to = null);

        /// <summary>
        /// Gets all changes within a date range
        /// </summary>
        Task<List<AuditLogEntry>> GetAllChangesAsync(System.DateTimeOffset from, System.DateTimeOffset to);

        /// <summary>
        /// Gets changes for a specific transaction/operation
        /// </summary>
        Task<List<AuditLogEntry>> GetTransactionHistoryAsync(Guid transactionId);

        /// <summary>
        /// Gets user information for audit logging
        /// </summary>
        Task<string> GetUserDisplayNameAsync(int userId);

        /// <summary>
        /// Gets the most recent changes
        /// </summary>
        Task<List<AuditLogEntry>> GetRecentChangesAsync(int count = 100);
    }
}
