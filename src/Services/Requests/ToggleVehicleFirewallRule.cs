/*
 * Turns one vehicle firewall rule on or off within a program.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class ToggleVehicleFirewallRule
{
    public int ProgramId { get; set; }
    public int RuleId { get; set; }
    public bool IsEnabled { get; set; }
}
