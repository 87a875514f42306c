/*
 * Query options for notifications. Paging starts at page 1 with 100 items per page. By default
 * drafts are included and archived items are excluded.
 */
using System;

namespace CysaRio.AgencyPortal.Logic.Entities;

public class NotificationFilter
{
	public bool IncludeArchived { get; set; }
	public string? TitleSearch { get; set; }
	public DateTimeOffset? StartDate { get; set; }
	public DateTimeOffset? EndDate { get; set; }
	/// <summary>
	/// Null applies no read-state filter; true or false selects one state.
	/// </summary>
	public bool? IsRead { get; set; }
	public int Page { get; set; } = 1;
	public int PageSize { get; set; } = 100;
	public bool IncludeDrafts { get; set; } = true;
}
