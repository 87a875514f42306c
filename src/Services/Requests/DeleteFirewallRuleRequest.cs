/*
 * Identifies a firewall rule to delete by its id and its program id.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class DeleteFirewallRuleRequest
{
    public int ProgramId { get; set; }
    public int FirewallRuleId { get; set; }
}
