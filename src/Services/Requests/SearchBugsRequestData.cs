/*
 * Pages through bug reports, with an optional login and optional start and end dates to narrow the
 * results.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests
{
    public class SearchBugsRequestData
    {
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public string? Login { get; set; }
        public DateTimeOffset? StartDate { get; set; }
        public DateTimeOffset? EndDate { get; set; }
    }
}
