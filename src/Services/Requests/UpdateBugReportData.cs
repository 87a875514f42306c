/*
 * Updates a bug report's status, held as an int, with an optional resolver name and resolver
 * notes.
 */
namespace CysaRio.AgencyPortal.Logic.Services.Requests;

public class UpdateBugReportData
{

    public int BugReportId { get; set; }
    public string? ResolvedBy { get; set; }
    public string? ResolverNotes { get; set; }
    public int BugStatus { get; set; }
}
