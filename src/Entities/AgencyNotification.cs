/*
 * Data holder for one notification: its title, message, draft, archive and delete flags, expiry
 * and timestamps, and read state. Each bool flag defaults to false and both ids default to zero.
 */
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;
public class AgencyNotification
{
	public int NotificationId { get; set; } = 0;
	public int UserId { get; set; } = 0;
	/// <summary>
	/// Nullable, unlike UserId, so a missing agent is null instead of zero.
	/// </summary>
	public int? AgentId { get; set; }
	public bool IsDraft { get; set; }
	public string? Title { get; set; }
	public string? Message { get; set; }
	public DateTimeOffset ExpirationDate { get; set; }
	public bool IsArchived { get; set; } = false;
	public bool IsDeleted { get; set; } = false;
	public DateTimeOffset DateAdded { get; set; } = default;
	public DateTimeOffset LastModified { get; set; } = default;
	public bool AllOffices { get; set; }
	public bool FirstRead { get; set; } = false;
	public string? ProducerCodeList { get; set; } = default;
	public bool IsRead { get; set; } = false;
	public DateTimeOffset? ReadDate { get; set; }
}
