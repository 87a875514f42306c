/*
 * Selects firewall rules by program id and manufacturer name.
 */
using CysaRio.AgencyPortal.Logic.Enums;

namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class LoadFirewallRuleRequest
    {
        public int ProgramId { get; set; }
        public string Manufacturer { get; set; }
    }
}
