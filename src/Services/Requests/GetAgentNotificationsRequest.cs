/*
 * Selects notifications by agent id and office code.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class GetAgentNotificationsRequest
{
    public int AgentId { get; set; }
    public string OfficeCode { get; set; }
}
