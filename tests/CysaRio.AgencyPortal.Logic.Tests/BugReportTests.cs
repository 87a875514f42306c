/*
 * Exercises BugReportService on the SQL database. A unique login ties every report to one test
 * run, and the login is then used to find the reports again through paged search. The test saves
 * two reports, pages and date-filters them, marks one as spam, resolves the other, and reads both
 * back, including the image bytes. A second test reads an id with no report.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Enums;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.AgencyPortal.Logic.Services;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

public class BugReportTests
{
    private readonly BugReportService service = new BugReportService(NullLogger<BugReportService>.Instance,
        new BugReportPersistence(new BugReportProvider(TestSettings.SqlConnection)));

    /// <summary>
    /// The helper checks that the search raised no error and returns the page's first report, or
    /// null when the page is empty.
    /// </summary>
    private BugReport Page(string login, int page = 1, int size = 10, DateTimeOffset? start = null, DateTimeOffset? end = null)
    {
        var response = service.PageBugReports(new ServiceRequest<SearchBugsRequestData>(
            new SearchBugsRequestData { Login = login, PageNumber = page, PageSize = size, StartDate = start, EndDate = end }));
        Assert.False(response.HasErrors, response.GetFirstError());
        return response.ResponseData.List.FirstOrDefault();
    }

    [Fact]
    public void ReportsAreSavedPagedMarkedUpdatedAndReadBack()
    {
        string login = TestSettings.Unique("bug");
        // The image is compared byte for byte after reading back; it includes a value above 127.
        byte[] image = [1, 2, 3, 250];
        DateTimeOffset before = DateTimeOffset.UtcNow.AddMinutes(-1);
        Assert.False(service.AddBugReport(new ServiceRequest<BugReport>(new BugReport { Login = login, PageUrl = "/quote", DisplayMessage = "first", QuoteId = 7 })).HasErrors);
        Assert.False(service.AddBugReport(new ServiceRequest<BugReport>(new BugReport { Login = login, PageUrl = "/quote", DisplayMessage = "second", ImageData = image })).HasErrors);

        // With a page size of 1, the two reports give 2 pages, each holding one report.
        var paged = service.PageBugReports(new ServiceRequest<SearchBugsRequestData>(new SearchBugsRequestData { Login = login, PageNumber = 1, PageSize = 1 })).ResponseData;
        Assert.Equal(2, paged.RecordCount);
        Assert.Equal(2, paged.PageCount);
        Assert.Single(paged.List);
        Assert.Equal(login, paged.List[0].Login);

        // A window around now finds the reports; a start a day ahead finds none, so the helper
        // returns null.
        Assert.NotNull(Page(login, start: before, end: DateTimeOffset.UtcNow.AddMinutes(1)));
        Assert.Null(Page(login, start: DateTimeOffset.UtcNow.AddDays(1)));

        var all = service.PageBugReports(new ServiceRequest<SearchBugsRequestData>(new SearchBugsRequestData { Login = login, PageNumber = 1, PageSize = 10 })).ResponseData.List;
        // The ids are picked out by message, because the tests never assert the order of the list.
        int withImage = all.Single(X => X.DisplayMessage == "second").BugReportId;
        int plain = all.Single(X => X.DisplayMessage == "first").BugReportId;

        Assert.False(service.MarkBugAsSpam(new ServiceRequest<BugReportSpamRequestData>(new BugReportSpamRequestData { BugReportId = plain, IsSpam = true })).HasErrors);
        Assert.Equal(BugReportStatusType.Spam, service.GetBugReport(new ServiceRequest<int>(plain)).ResponseData.BugStatus);

        // BugStatus goes in as the enum's int value and comes back as BugReportStatusType.
        Assert.False(service.UpdateBugReport(new ServiceRequest<UpdateBugReportData>(new UpdateBugReportData
        { BugReportId = withImage, ResolvedBy = "dev", ResolverNotes = "fixed", BugStatus = (int)BugReportStatusType.Resolved })).HasErrors);

        var read = service.GetBugReport(new ServiceRequest<int>(withImage)).ResponseData;
        Assert.Equal(("dev", "fixed", BugReportStatusType.Resolved), (read.ResolvedBy, read.ResolverNotes, read.BugStatus));
        Assert.Equal(image, read.ImageData);
        // A report saved without an image reads back with null ImageData.
        Assert.Null(service.GetBugReport(new ServiceRequest<int>(plain)).ResponseData.ImageData);
    }

    [Fact]
    public void AMissingReportGivesNullAndNoError()
    {
        // An id of int.MaxValue is expected to have no report; a missing report gives null data
        // and no error.
        var response = service.GetBugReport(new ServiceRequest<int>(int.MaxValue));
        Assert.False(response.HasErrors);
        Assert.Null(response.ResponseData);
    }
}
