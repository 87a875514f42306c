/*
 * Selects validation rules by program id and trigger id.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class SelectValidationRulesRequest
    {
        public int ProgramId { get; set; }
        public int TriggerId { get; set; }
    }
}
