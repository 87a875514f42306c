using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

/// <summary>
/// Links a <see cref="AgencyNotification"/> to an office or specific user as a recipient.
/// </summary>
public class NotificationRecipient
{
	public int Id { get; set; }
	public int NotificationId { get; set; }
	/// <summary>
	/// Holds the user id as a string, unlike the int user ids used elsewhere.
	/// </summary>
	public string? UserId { get; set; }
	public int OfficeId { get; set; } = 0;
	public bool IsRead { get; set; } = false;
	public DateTimeOffset? ReadDate { get; set; }
}
