/*
 * Identifies one notification by id, together with its office and agent.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class MarkNotificationAsReadRequest
{
    public int NotificationId { get; set; }
    public string OfficeCode { get; set; }
    public int AgentId { get; set; }
}
