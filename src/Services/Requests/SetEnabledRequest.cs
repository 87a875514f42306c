/*
 * Turns one rule on or off for a given program and trigger.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class SetEnabledRequest
    {
        public int ProgramId { get; set; }
        public int TriggerId { get; set; }
        public int RuleId { get; set; }
        public bool IsEnabled { get; set; }
    }
}
