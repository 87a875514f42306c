/*
 * Exposes the company dashboard's queries as request/response calls. Each public method checks its
 * request, passes the period type from the request data to the matching
 * CompanyDashboardPersistence query, and wraps the result in a ServiceResponse. Failures inside
 * the query are not rethrown: the exception message is added to the response as an error, and only
 * exceptions that IsServiceException does not recognise are also logged. The two injected fields
 * are the only state, and no method depends on another having been called first.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

/// <summary>
/// Business logic for the Company Dashboard — operational KPIs across all agencies.
/// </summary>
public class CompanyDashboardService
{
    /// <summary>
    /// Source of every query result; the service only forwards the period type and adds no
    /// filtering or shaping of its own.
    /// </summary>
    private readonly CompanyDashboardPersistence persistence;
    /// <summary>
    /// Receives entries only for exceptions not flagged by IsServiceException, so expected service
    /// failures reach the caller through the response without a log entry.
    /// </summary>
    private readonly ILogger<CompanyDashboardService> logger;

    public CompanyDashboardService(
        CompanyDashboardPersistence persistence,
        ILogger<CompanyDashboardService> logger)
    {
        this.persistence = persistence;
        this.logger = logger;
    }

    /// <summary>
    /// Gets the KPI snapshot for the requested period.
    /// </summary>
    public ServiceResponse<CompanyKpiSnapshot> GetKpiSnapshot(ServiceRequest<CompanyDashboardRequest> request)
    {
        // These null checks sit outside the try block, so a null request or null RequestData
        // throws ArgumentNullException to the caller instead of becoming a response error.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<CompanyKpiSnapshot>();
        try
        {
            // ResponseData is assigned only when the query returns; if it throws, the response
            // keeps whatever ResponseData it was created with and carries the error message
            // instead.
            response.ResponseData = this.persistence.GetKpiSnapshot(request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            // Exceptions for which IsServiceException is true skip logging but still add their
            // message below, so every caught failure reaches the caller as an error either way.
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>
    /// Gets the operational conversion funnel for the requested period.
    /// </summary>
    public ServiceResponse<List<CompanyFunnelStep>> GetFunnelSnapshot(ServiceRequest<CompanyDashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<CompanyFunnelStep>>();
        try
        {
            response.ResponseData = this.persistence.GetFunnelSnapshot(request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>
    /// Gets per-program volume + performance grid.
    /// </summary>
    public ServiceResponse<List<CompanyProgramRow>> GetProgramSnapshot(ServiceRequest<CompanyDashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<CompanyProgramRow>>();
        try
        {
            response.ResponseData = this.persistence.GetProgramSnapshot(request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>
    /// Gets per-zip-code volume for the requested period.
    /// </summary>
    public ServiceResponse<List<CompanyZipCodeRow>> GetZipCodeSnapshot(ServiceRequest<CompanyDashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<CompanyZipCodeRow>>();
        try
        {
            response.ResponseData = this.persistence.GetZipCodeSnapshot(request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>
    /// Gets per-agency operational rows for the requested period.
    /// </summary>
    public ServiceResponse<List<CompanyAgencyRow>> GetAgencyRows(ServiceRequest<CompanyDashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<CompanyAgencyRow>>();
        try
        {
            response.ResponseData = this.persistence.GetAgencyRows(request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>
    /// Gets the rolling live-snapshot strip of intake counts.
    /// Independent of PeriodType — always shows these fixed windows.
    /// </summary>
    public ServiceResponse<CompanyLiveStrip> GetLiveStrip(ServiceRequest<CompanyDashboardRequest> request)
    {
        // Only the request itself is checked; RequestData may be null here because the live strip
        // query takes no arguments from it.
        ArgumentNullException.ThrowIfNull(request);

        var response = new ServiceResponse<CompanyLiveStrip>();
        try
        {
            // No period type is passed, so this call does not vary with the period the caller
            // selected.
            response.ResponseData = this.persistence.GetLiveStrip();
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }
}
