using System.Reflection;
using CysaRio.AgencyPortal.Logic.Entities;

namespace CysaRio.AgencyPortal.Logic.Services;

/// <summary>
/// Extension methods for IAuditService to simplify common auditing patterns
/// </summary>
public static class AuditServiceExtensions
{
    /// <summary>
    /// Logs changes between two entity objects by comparing all properties
    /// Typically used when updating an existing entity
    /// </summary>
    /// <typeparam name="T">Type of the entity being audited</typeparam>
    /// <param name="auditService">The audit service instance</param>
    /// <param name="originalEntity">Original entity before modification</param>
    /// <param name="modifiedEntity">Modified entity after changes</param>
    /// <param name="userId">ID of the user making the change</param>
    /// <param name="userName">Name/email of the user making the change</param>
    /// <param name="ipAddress">IP address of the user</param>
    /// <param name="entityType">Type name of the entity (e.g., "AgencyEntity", "Policy")</param>
    /// <param name="entityId">Primary key of the entity</param>
    public static async Task LogChangeAsync<T>(
        this IAuditService auditService,
        T originalEntity,
        T modifiedEntity,
        int userId,
        string userName,
        string? ipAddress,
        string entityType,
        int entityId) where T : class
    {
        if (auditService == null)
            throw new ArgumentNullException(nameof(auditService));
        if (modifiedEntity == null)
            throw new ArgumentNullException(nameof(modifiedEntity));
        if (string.IsNullOrWhiteSpace(entityType))
            throw new ArgumentException("Entity type cannot be empty", nameof(entityType));

        // A null original means the entity is new, so every readable non-null property is logged
        // rather than a diff.
        var changeType = originalEntity == null ? AuditChangeType.Created : AuditChangeType.Updated;
        var changes = auditService.DetectChanges(originalEntity, modifiedEntity);

        // An update with no differing fields writes nothing, so re-saving an unchanged record
        // leaves no audit rows.
        if (changeType == AuditChangeType.Updated && !changes.Any())
            return; // No changes detected, skip audit

        // One transaction id is shared by every entry from this call, so a single save can be
        // regrouped from its per-field rows.
        var transactionId = Guid.NewGuid();
        var auditEntries = new List<AuditLogEntry>();

        if (changeType == AuditChangeType.Created)
        {
            // For new entities, log one entry per property (with null old value)
            var properties = modifiedEntity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                // Write-only and skip-listed properties are left out; the skip list matches names
                // ignoring case.
                if (property.CanRead && !ShouldSkipProperty(property.Name))
                {
                    // A getter that throws drops only that field, and the remaining properties are
                    // still logged.
                    try
                    {
                        var value = property.GetValue(modifiedEntity);
                        // Null values are not logged on creation, so a missing field row means the
                        // value was null.
                        if (value != null)
                        {
                            auditEntries.Add(new AuditLogEntry
                            {
                                ChangedByUserId = userId,
                                ChangedByUserName = userName,
                                ChangedDateTime = DateTimeOffset.UtcNow,
                                EntityType = entityType,
                                EntityId = entityId,
                                FieldName = property.Name,
                                OldValue = null,
                                NewValue = ConvertToString(value),
                                ChangeType = AuditChangeType.Created.ToString(),
                                IPAddress = ipAddress,
                                TransactionId = transactionId
                            });
                        }
                    }
                    catch { }
                }
            }
        }
        else
        {
            // For updated entities, log only changed fields
            foreach (var change in changes)
            {
                auditEntries.Add(new AuditLogEntry
                {
                    ChangedByUserId = userId,
                    ChangedByUserName = userName,
                    ChangedDateTime = DateTimeOffset.UtcNow,
                    EntityType = entityType,
                    EntityId = entityId,
                    FieldName = change.FieldName,
                    OldValue = change.OldValue,
                    NewValue = change.NewValue,
                    ChangeType = AuditChangeType.Updated.ToString(),
                    IPAddress = ipAddress,
                    TransactionId = transactionId
                });
            }
        }

        // The batch call is made only when there is at least one entry, so an entity with no
        // loggable fields writes nothing.
        if (auditEntries.Any())
        {
            await auditService.LogAuditBatchAsync(auditEntries);
        }
    }

    /// <summary>
    /// Logs deletion of an entity
    /// </summary>
    /// <typeparam name="T">Type of the entity being audited</typeparam>
    /// <param name="auditService">The audit service instance</param>
    /// <param name="deletedEntity">Entity being deleted</param>
    /// <param name="userId">ID of the user making the change</param>
    /// <param name="userName">Name/email of the user making the change</param>
    /// <param name="ipAddress">IP address of the user</param>
    /// <param name="entityType">Type name of the entity</param>
    /// <param name="entityId">Primary key of the entity</param>
    public static async Task LogDeletionAsync<T>(
        this IAuditService auditService,
        T deletedEntity,
        int userId,
        string userName,
        string? ipAddress,
        string entityType,
        int entityId) where T : class
    {
        if (auditService == null)
            throw new ArgumentNullException(nameof(auditService));
        // Unlike the change method, there is no entity-type check here, so an empty type name is
        // passed through.
        if (deletedEntity == null)
            throw new ArgumentNullException(nameof(deletedEntity));

        var transactionId = Guid.NewGuid();
        var auditEntries = new List<AuditLogEntry>();

        // For deleted entities, log all non-system fields with their final values
        var properties = deletedEntity.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
        // Each non-null field is logged with its last value as the old value and null as the new
        // one, so the deleted state can be read back.
        foreach (var property in properties)
        {
            if (property.CanRead && !ShouldSkipProperty(property.Name))
            {
                try
                {
                    var value = property.GetValue(deletedEntity);
                    if (value != null)
                    {
                        auditEntries.Add(new AuditLogEntry
                        {
                            ChangedByUserId = userId,
                            ChangedByUserName = userName,
                            ChangedDateTime = DateTimeOffset.UtcNow,
                            EntityType = entityType,
                            EntityId = entityId,
                            FieldName = property.Name,
                            OldValue = ConvertToString(value),
                            NewValue = null,
                            ChangeType = AuditChangeType.Deleted.ToString(),
                            IPAddress = ipAddress,
                            TransactionId = transactionId
                        });
                    }
                }
                catch { }
            }
        }

        if (auditEntries.Any())
        {
            await auditService.LogAuditBatchAsync(auditEntries);
        }
    }

    /// <summary>
    /// Gets the client IP address from an HttpContext
    /// </summary>
    public static string? GetClientIpAddress(this Microsoft.AspNetCore.Http.HttpContext httpContext)
    {
        if (httpContext == null)
            return null;

        // Check for forwarded IP (when behind proxy/load balancer); only a proxy on this machine
        // (a loopback peer) is trusted with the header, since any client can send one.
        var forwardedFor = httpContext.Request.Headers["X-Forwarded-For"].FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(forwardedFor) && httpContext.Connection.RemoteIpAddress is { } peer && System.Net.IPAddress.IsLoopback(peer))
        {
            return forwardedFor.Split(',')[0].Trim();
        }

        // Without a trusted forwarded header the socket peer is used, which behind a proxy is the
        // proxy's own address.
        return httpContext.Connection.RemoteIpAddress?.ToString();
    }

    /// <summary>
    /// Checks if a property should be skipped from auditing
    /// </summary>
    internal static bool ShouldSkipProperty(string propertyName)
    {
        // Secrets and bookkeeping fields such as keys, timestamps and concurrency tokens are never
        // written to the audit trail.
        var skipProperties = new[] { 
            "Password", "PasswordHash", "ConfirmPassword", 
            "Id", "CreatedDate", "UpdatedDate", "Timestamp",
            "RowVersion", "ConcurrencyStamp", "DateAdded", "LastModified"
        };
        return skipProperties.Contains(propertyName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts a value to its string representation for auditing
    /// </summary>
    internal static string? ConvertToString(object value)
    {
        if (value == null)
            return null;

        // Dates use the round-trip "O" format, so stored values keep full precision and offset
        // regardless of culture.
        return value switch
        {
            DateTime dt => dt.ToString("O"),
            DateTimeOffset dto => dto.ToString("O"),
            bool b => b.ToString(),
            _ => value.ToString()
        };
    }
}
