using System;
using System.ComponentModel.DataAnnotations;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Represents a single field-level change on a portal entity, used for compliance auditing.
/// Each row captures: who changed what field, from what value, to what value, and when.
/// </summary>
public class AuditLogEntry
{
	/// <summary>Primary key.</summary>
	[Key]
	public long AuditLogId { get; set; }

	/// <summary>User or service account that triggered the change.</summary>
	[Required]
	public int ChangedByUserId { get; set; }

	/// <summary>Display name of the changing user.</summary>
	[StringLength(256)]
	public string? ChangedByUserName { get; set; }

	/// <summary>Timestamp of the change.</summary>
	[Required]
	public DateTimeOffset ChangedDateTime { get; set; }

	/// <summary>
	/// Entity type being audited.
	/// </summary>
	[Required]
	[StringLength(100)]
	public string EntityType { get; set; } = string.Empty;

	/// <summary>Key of the changed entity record.</summary>
	[Required]
	public int EntityId { get; set; }

	/// <summary>
	/// The specific field whose value changed.
	/// </summary>
	[Required]
	[StringLength(100)]
	public string FieldName { get; set; } = string.Empty;

	/// <summary>
	/// Discriminator for the type of modification made to the entity.
	/// </summary>
	[Required]
	[StringLength(20)]
	public string ChangeType { get; set; } = string.Empty;

	/// <summary>
	/// String representation of the field's previous value.
	/// </summary>
	public string? OldValue { get; set; }

	/// <summary>
	/// String representation of the field's new value.
	/// </summary>
	public string? NewValue { get; set; }

	/// <summary>
	/// IP address of the request that made the change, if any.
	/// </summary>
	[StringLength(45)]
	public string? IPAddress { get; set; }

	/// <summary>
	/// Identifier of the transaction that generated this change, if any.
	/// </summary>
	public Guid? TransactionId { get; set; }
}

/// <summary>One old→new value pair for a single field.</summary>
public class FieldChange
{
	/// <summary>
	/// Same field, old and new value shape as AuditLogEntry, without who, when or which entity.
	/// </summary>
	public string FieldName { get; set; } = string.Empty;
	public string? OldValue { get; set; }
	public string? NewValue { get; set; }
}
