/*
 * Passes bug report requests from callers to the persistence layer, one synchronous call per
 * method, inside ServiceResponse envelopes. Exceptions are caught, logged with their message and
 * added as errors on the response instead of propagating, so callers check the response for
 * errors. The service keeps no state of its own besides its logger and persistence.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

public class BugReportService
{
    private readonly ILogger<BugReportService> logger;
    private readonly BugReportPersistence persistence;

    public BugReportService(ILogger<BugReportService> logger, BugReportPersistence persistence)
    {
        this.logger = logger;
        this.persistence = persistence;
    }

    public ServiceResponse AddBugReport(ServiceRequest<BugReport> request)
    {
        var response = new ServiceResponse();
        try
        {
            // The submitted report is passed to persistence as it arrived, with no validation
            // here.
            this.persistence.SaveNewBugReport(request.RequestData);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<PageSet<BugReport>> PageBugReports(ServiceRequest<SearchBugsRequestData> request)
    {
        var response = new ServiceResponse<PageSet<BugReport>>();
        try
        {
            var d = request.RequestData;
            // Page number, page size, login and date range are forwarded unchecked; paging and
            // filtering rules, including what empty filters mean, are left to persistence.
            var pageset = this.persistence.PageBugReports(
                d.PageNumber,
                d.PageSize,
                d.Login,
                d.StartDate,
                d.EndDate
            );
            response.ResponseData = pageset;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse MarkBugAsSpam(ServiceRequest<BugReportSpamRequestData> request)
    {
        var response = new ServiceResponse();
        try
        {
            var d = request.RequestData;
            // When the request names no resolver, the change is attributed to "System".
            this.persistence.MarkBugAsSpam(d.BugReportId, d.IsSpam, d.Resolver ?? "System");
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse UpdateBugReport(ServiceRequest<UpdateBugReportData> request)
    {
        var response = new ServiceResponse();
        try
        {
            var d = request.RequestData;
            // Only the id, resolver, notes and status come from the request; every other property
            // of this BugReport keeps its initializer default.
            var bugReport = new BugReport
            {
                BugReportId = d.BugReportId,
                ResolvedBy = d.ResolvedBy,
                ResolverNotes = d.ResolverNotes,
                BugStatus = (Enums.BugReportStatusType)d.BugStatus
            };
            this.persistence.UpdateBugReport(bugReport);
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<BugReport?> GetBugReport(ServiceRequest<int> request)
    {
        var response = new ServiceResponse<BugReport?>();
        try
        {
            var bugReportId = request.RequestData;
            // The report is passed through unchanged and may be null, so a response with no errors
            // can still carry no report.
            var bugReport = this.persistence.GetBugReport(bugReportId);
            response.ResponseData = bugReport;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }
}
