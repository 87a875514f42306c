/*
 * Serves the producer dashboard by turning each request into one DashboardPersistence query scoped
 * to the request's ProducerCode, and for the period-based views also to its PeriodType. Every
 * method follows the same shape: it rejects a null request or null RequestData by throwing, runs
 * the query inside a try block, and on failure returns a ServiceResponse carrying the exception
 * message rather than throwing. Exceptions not recognised by IsServiceException are also logged.
 * The methods are independent of each other and share only the injected persistence and logger.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services;

/// <summary>
/// Business logic for the producer Dashboard KPI window.
/// </summary>
public class DashboardService
{
    /// <summary>
    /// Performs every lookup; its results are placed into ResponseData unchanged.
    /// </summary>
    private readonly DashboardPersistence persistence;
    /// <summary>
    /// Written to only when a caught exception is not a service exception.
    /// </summary>
    private readonly ILogger<DashboardService> logger;

    public DashboardService(DashboardPersistence persistence, ILogger<DashboardService> logger)
    {
        this.persistence = persistence;
        this.logger = logger;
    }

    /// <summary>Gets the KPI snapshot for the producer and period.</summary>
    public ServiceResponse<DashboardKpiSnapshot> GetKpiSnapshot(ServiceRequest<DashboardRequest> request)
    {
        // Thrown before the try, so these ArgumentNullExceptions escape to the caller rather than
        // being turned into response errors.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<DashboardKpiSnapshot>();
        try
        {
            // Both ProducerCode and PeriodType flow straight to the query; the service applies no
            // defaults, so a null or empty producer code is passed through as given.
            response.ResponseData = this.persistence.GetKpiSnapshot(request.RequestData.ProducerCode, request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            // Service exceptions skip logging; every caught exception, logged or not, adds its
            // message to the response, and ResponseData is left unassigned.
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>Gets the conversion funnel snapshot.</summary>
    public ServiceResponse<List<DashboardFunnelStep>> GetFunnelSnapshot(ServiceRequest<DashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<DashboardFunnelStep>>();
        try
        {
            response.ResponseData = this.persistence.GetFunnelSnapshot(request.RequestData.ProducerCode, request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>Gets average premium for the selected period.</summary>
    public ServiceResponse<DashboardAvgPremium> GetAvgPremium(ServiceRequest<DashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<DashboardAvgPremium>();
        try
        {
            response.ResponseData = this.persistence.GetAvgPremium(request.RequestData.ProducerCode, request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>Gets the coverage mix for the selected period.</summary>
    public ServiceResponse<List<DashboardCoverageItem>> GetCoverageMix(ServiceRequest<DashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<DashboardCoverageItem>>();
        try
        {
            // The coverage mix is returned as a list; on failure no list is assigned, so callers
            // need to check the response's errors before reading it.
            response.ResponseData = this.persistence.GetCoverageMix(request.RequestData.ProducerCode, request.RequestData.PeriodType);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>Gets abandoned quotes for the producer, independent of the selected period.</summary>
    public ServiceResponse<List<DashboardAbandonedQuote>> GetAbandonedQuotes(ServiceRequest<DashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<DashboardAbandonedQuote>>();
        try
        {
            response.ResponseData = this.persistence.GetAbandonedQuotes(request.RequestData.ProducerCode);
        }
        catch (Exception ex)
        {
            if (!ex.IsServiceException())
                this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }
        return response;
    }

    /// <summary>Gets policies awaiting e-signature.</summary>
    public ServiceResponse<List<DashboardPendingEsig>> GetPendingESignatures(ServiceRequest<DashboardRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.RequestData);

        var response = new ServiceResponse<List<DashboardPendingEsig>>();
        try
        {
            // Like the abandoned quotes query, this takes only ProducerCode; PeriodType in the
            // request is ignored, so changing the selected period does not change this list.
            response.ResponseData = this.persistence.GetPendingESignatures(request.RequestData.ProducerCode);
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
