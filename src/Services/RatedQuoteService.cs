/*
 * Wraps rated-quote persistence so callers get a ServiceResponse instead of exceptions. Each
 * method checks its request arguments, reads fields from RequestData, makes one persistence call
 * and stores the result as ResponseData. Any exception from that call is logged through the
 * injected logger and its message is added to the response as an error, so callers must inspect
 * the response's errors rather than catch. The argument null checks run before the try block, so
 * those still throw to the caller.
 */
using Microsoft.Extensions.Logging;

using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Entities;

using System;

namespace CysaRio.AgencyPortal.Logic.Services;

public class RatedQuoteService
{
    private readonly RatedQuotePersistence persistence;
    private readonly ILogger<RatedQuoteService> logger;

    public RatedQuoteService(
        RatedQuotePersistence persistence,
        ILogger<RatedQuoteService> logger)
    {
        this.persistence = persistence;
        this.logger = logger;
    }
    
    public ServiceResponse<int> InsertRatedQuote(ServiceRequest<InsertRatedQuoteRequest> request)
    {
        // Both checks sit outside the try block, so a null request or null RequestData throws
        // ArgumentNullException to the caller instead of becoming a response error.
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<int>();

        try
        {
            var requestId = request.RequestData.RequestId;
            var quote = request.RequestData.Quote;
            var firstName = request.RequestData.FirstName;
            var lastName = request.RequestData.LastName;
            var producerCode = request.RequestData.ProducerCode;
            var programId = request.RequestData.ProgramId;
            var rateReturned = request.RequestData.RateReturned;
            var quoteSource = request.RequestData.QuoteSource;

            // Only the quote is checked here; the names, codes and other fields pass to
            // persistence as given. With a null quote the method returns early, without a
            // persistence call, and ResponseData is never assigned.
            if (quote == null)
            {
                response.AddError("Quote cannot be null");
                return response;
            }

            var results = this.persistence.InsertRatedQuote(
                requestId,
                quote,
                firstName,
                lastName,
                producerCode,
                programId,
                rateReturned,
                quoteSource);

            // The int returned by persistence becomes ResponseData. If the call throws, this line
            // is skipped and ResponseData stays unassigned, so callers should check for errors
            // before trusting the value.
            response.ResponseData = results;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<Quote> SelectRatedQuoteByRequestId(ServiceRequest<SelectRatedQuoteRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<Quote>();

        try
        {
            var requestId = request.RequestData.RequestId;
            // The two select methods share the same request type and differ only in the
            // persistence call they make: this one returns the bare Quote, while the next returns
            // a RatedQuoteResult.
            var result = this.persistence.SelectRatedQuoteByRequestId(requestId);
            response.ResponseData = result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }

    public ServiceResponse<RatedQuoteResult> SelectRatedQuoteWithMetadataByRequestId(ServiceRequest<SelectRatedQuoteRequest> request)
    {
        ArgumentNullException.ThrowIfNull(request, nameof(request));
        ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

        var response = new ServiceResponse<RatedQuoteResult>();

        try
        {
            var requestId = request.RequestData.RequestId;
            var result = this.persistence.SelectRatedQuoteWithMetadataByRequestId(requestId);
            response.ResponseData = result;
        }
        catch (Exception ex)
        {
            this.logger.LogError(ex, ex.Message);
            response.AddError(ex.Message);
        }

        return response;
    }
}
