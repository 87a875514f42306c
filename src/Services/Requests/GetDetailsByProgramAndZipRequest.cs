/*
 * Looks up details by program id and a ZIP code held as a string.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class GetDetailsByProgramAndZipRequest
    {
        public int ProgramId { get; set; }
        public string ZipCode { get; set; }
    }
}
