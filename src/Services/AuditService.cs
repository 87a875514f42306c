using System.Reflection;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

/// <summary>
/// The audit trail over AuditPersistence. Failures are logged, not thrown: a write that fails
/// writes nothing, and a query that fails returns an empty list (a null display name).
/// </summary>
public class AuditService : IAuditService
{
    private readonly ILogger<AuditService> logger;
    private readonly AuditPersistence persistence;

    public AuditService(ILogger<AuditService> logger, AuditPersistence persistence)
    {
        this.logger = logger;
        this.persistence = persistence;
    }

    /// <summary>
    /// One change per public readable property whose value differs, with the same skip list and
    /// string form as AuditServiceExtensions. A null original counts every non-null value as
    /// changed; never null.
    /// </summary>
    public List<FieldChange> DetectChanges<T>(T originalEntity, T modifiedEntity) where T : class
    {
        var changes = new List<FieldChange>();
        var type = (modifiedEntity ?? originalEntity)?.GetType();
        if (type == null)
            return changes;
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (!property.CanRead || AuditServiceExtensions.ShouldSkipProperty(property.Name))
                continue;
            // A getter that throws drops only that field, as in the extension methods.
            try
            {
                var oldValue = originalEntity == null ? null : AuditServiceExtensions.ConvertToString(property.GetValue(originalEntity));
                var newValue = modifiedEntity == null ? null : AuditServiceExtensions.ConvertToString(property.GetValue(modifiedEntity));
                if (oldValue != newValue)
                    changes.Add(new FieldChange { FieldName = property.Name, OldValue = oldValue, NewValue = newValue });
            }
            catch { }
        }
        return changes;
    }

    public Task LogAuditAsync(AuditLogEntry auditEntry)
    {
        return this.LogAuditBatchAsync(new[] { auditEntry });
    }

    /// <summary>
    /// Writes the entries one by one; a failure stops the batch and is logged.
    /// </summary>
    public Task LogAuditBatchAsync(IEnumerable<AuditLogEntry> auditEntries)
    {
        try
        {
            foreach (var entry in auditEntries)
                this.persistence.SaveAuditLogEntry(entry);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
        }
        return Task.CompletedTask;
    }

    public Task<List<AuditLogEntry>> GetAuditHistoryAsync(string entityType, int entityId)
    {
        return this.Select(() => this.persistence.SelectAuditLog(entityType: entityType, entityId: entityId));
    }

    public Task<List<AuditLogEntry>> GetUserActivityAsync(int userId, DateTimeOffset? from = null, DateTimeOffset? to = null)
    {
        return this.Select(() => this.persistence.SelectAuditLog(userId: userId, from: from, to: to));
    }

    public Task<List<AuditLogEntry>> GetChangesByEntityTypeAsync(string entityType, DateTimeOffset? from = null, DateTimeOffset? to = null)
    {
        return this.Select(() => this.persistence.SelectAuditLog(entityType: entityType, from: from, to: to));
    }

    public Task<List<AuditLogEntry>> GetAllChangesAsync(DateTimeOffset from, DateTimeOffset to)
    {
        return this.Select(() => this.persistence.SelectAuditLog(from: from, to: to));
    }

    public Task<List<AuditLogEntry>> GetTransactionHistoryAsync(Guid transactionId)
    {
        return this.Select(() => this.persistence.SelectAuditLog(transactionId: transactionId));
    }

    /// <summary>
    /// No user store is referenced by this library, so the name is the ChangedByUserName of the
    /// user's latest audit row; null when the user has none.
    /// </summary>
    public async Task<string> GetUserDisplayNameAsync(int userId)
    {
        var latest = await this.Select(() => this.persistence.SelectAuditLog(userId: userId, count: 1));
        return latest.FirstOrDefault()?.ChangedByUserName;
    }

    public Task<List<AuditLogEntry>> GetRecentChangesAsync(int count = 100)
    {
        return this.Select(() => this.persistence.SelectAuditLog(count: count));
    }

    /// <summary>
    /// Runs a query, newest first; an empty list when it fails.
    /// </summary>
    private Task<List<AuditLogEntry>> Select(Func<List<AuditLogEntry>> query)
    {
        try
        {
            return Task.FromResult(query());
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            return Task.FromResult(new List<AuditLogEntry>());
        }
    }
}
