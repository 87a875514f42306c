/*
 * Asks for one page of audit log entries between two dates, optionally filtered by user name and
 * entity type.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class PageAuditLogRequest
{
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public DateTimeOffset StartDate { get; set; }

    public DateTimeOffset EndDate { get; set; }
    public string? ChangedByUserName { get; set; }
    public string? EntityType { get; set; }
}
