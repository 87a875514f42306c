/*
 * Marks one bug report, by id, as spam or not, along with the resolver's name.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class BugReportSpamRequestData
    {
        public int BugReportId { get; set; }
        public bool IsSpam { get; set; }
        public string Resolver { get; set; }
    }
}
