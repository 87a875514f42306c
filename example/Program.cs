// A caller's part: wires the library's classes over the running stand-ins and calls a few jobs.
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging.Abstractions;

// The connection string comes from the PORTAL_SQL_CONNECTION environment variable. When that
// variable is unset, the ?? falls back to a local SQL Server listening on port 14333.
string connectionString = Environment.GetEnvironmentVariable("PORTAL_SQL_CONNECTION")
    ?? "Server=127.0.0.1,14333;Database=portal;User Id=portal;Password=portal;Encrypt=False";

// The service gets NullLogger, so anything it logs is discarded. Its persistence layer sits over a
// provider built from the same connection string.
var bugReports = new BugReportService(NullLogger<BugReportService>.Instance,
    new BugReportPersistence(new BugReportProvider(connectionString)));

// The suffix is the UTC time as HHmmss, so a run at 14:23:05 uses "example-142305". Two runs in
// the same second share a login, and the paging below counts both runs' reports.
string login = "example-" + DateTime.UtcNow.ToString("HHmmss");
var saved = bugReports.AddBugReport(new ServiceRequest<BugReport>(new BugReport
{
    Login = login,
    PageUrl = "/quotes/new",
    DisplayMessage = "The rate button did nothing",
    UserEmail = "agent@example.com"
}));
// A failed save is only printed and does not stop the run. The paging below still runs and may
// then report zero rows.
Console.WriteLine(saved.HasErrors ? $"Save failed: {saved.GetFirstError()}" : $"Saved a bug report for {login}");

var page = bugReports.PageBugReports(new ServiceRequest<SearchBugsRequestData>(
    new SearchBugsRequestData { Login = login, PageNumber = 1, PageSize = 10 }));
// Only a paging failure ends the program early, with exit code 1.
if (page.HasErrors)
{
    Console.WriteLine($"Paging failed: {page.GetFirstError()}");
    return 1;
}

Console.WriteLine($"{page.ResponseData.RecordCount} report(s) for {login}:");
foreach (var report in page.ResponseData.List)
{
    // The "u" format prints DateAdded in the universal sortable pattern yyyy-MM-dd HH:mm:ssZ.
    Console.WriteLine($"  #{report.BugReportId} {report.DateAdded:u} {report.PageUrl} \"{report.DisplayMessage}\" ({report.BugStatus})");
}
return 0;
