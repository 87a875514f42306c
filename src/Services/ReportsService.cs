/*
 * Exposes audit-log reporting queries: a paged search, plus lookups of the distinct entity types
 * and distinct users. Each method forwards to the reports persistence object, puts the result in a
 * ServiceResponse, and turns any exception into a logged error on that response.
 */
using Microsoft.Extensions.Logging;

using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Records;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Services;

using System;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Services;

public class ReportsService
{
    /// <summary>
    /// The fields are protected rather than private, so subclasses can reuse the same logger and
    /// persistence.
    /// </summary>
    protected readonly ILogger<ReportsService> logger;
    protected readonly ReportsPersistence persistence;

    public ReportsService(
        ILogger<ReportsService> logger,
        ReportsPersistence persistence)
    {
        this.logger = logger;
        this.persistence = persistence;
    }

    public ServiceResponse<PageSet<AuditLogRecord>> SearchAuditLog(ServiceRequest<PageAuditLogRequest> request)
    {
        var response = new ServiceResponse<PageSet<AuditLogRecord>>();
        try
        {
            // There are no argument checks here, so a null request or RequestData raises inside
            // the try; it is then logged and returned as a response error instead of thrown.
            var rd = request.RequestData;
            // The date range, page number, page size and both filters pass through unchanged, with
            // no range or paging checks in this method.
            var result = this.persistence.SearchAuditLog(
                rd.StartDate,
                rd.EndDate,
                rd.PageNumber,
                rd.PageSize,
                rd.ChangedByUserName,
                rd.EntityType);

            response.ResponseData = result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    public ServiceResponse<List<string>> GetAuditLogEntityTypes()
    {
        var response = new ServiceResponse<List<string>>();
        try
        {
            var results = this.persistence.GetDistinctEntityTypes();

            response.ResponseData = results;
        }
        catch (Exception ex)
        {
            // Unlike the search, these two lookups prefix the logged message with what was being
            // read, while the response error carries only the bare exception message.
            this.logger.LogError(ex, $"Error retrieving Audit Log Entity Types: {ex.Message}");
            response.AddError(ex.Message);
        }
        return response;
    }

    public ServiceResponse<List<string>> GetDistinctUsers()
    {
        var response = new ServiceResponse<List<string>>();
        try
        {
            var results = this.persistence.GetDistinctUsers();

            response.ResponseData = results;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, $"Error retrieving Audit Log Users: {ex.Message}");
            response.AddError(ex.Message);
        }
        return response;
    }
}
