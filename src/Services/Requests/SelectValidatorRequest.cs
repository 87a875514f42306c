/*
 * Selects one validator by its id within a program.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class SelectValidatorRequest
    {
        public int ValidatorId { get; set; }
        public int ProgramId { get; set; }
    }
}
