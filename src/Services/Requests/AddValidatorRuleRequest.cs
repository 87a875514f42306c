/*
 * Carries three integer ids (program, trigger and rule) with no defaults or checks.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class AddValidatorRuleRequest
    {
        public int ProgramId { get;set; }
        public int TriggerId { get;set; }
        public int RuleId { get;set; }
    }
}
