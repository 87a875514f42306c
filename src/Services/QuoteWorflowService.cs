/*
 * Tracks the steps of a quote workflow, each step keyed by a request ID and a step ID, by handing
 * every operation to a workflow persistence object. Each public method first validates its
 * identifiers outside the try block, so a null, empty or whitespace ID throws ArgumentException to
 * the caller, then makes one persistence call whose exceptions become response errors. Exceptions
 * for which IsServiceException returns true are returned but not logged. The methods that begin,
 * change or upsert a step also write an information or warning entry after the persistence call
 * succeeds, while the read methods log only on failure. No state is held between calls beyond the
 * injected persistence object and logger.
 */
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.Helpers.PortalLogic.Services;
using Microsoft.Extensions.Logging;
using CysaRio.AgencyPortal.Logic.Entities;

namespace CysaRio.AgencyPortal.Logic.Services
{
    /// <summary>
    /// Pairs the two keys each step operation takes; as a record it compares by value, so two
    /// instances with equal RequestId and StepId are equal.
    /// </summary>
    public record StepIdentifier(string RequestId, string StepId);

    public class QuoteWorflowService
    {
        /// <summary>
        /// Typed as the concrete persistence class rather than an interface, so substituting
        /// another step store means changing this field and the constructor.
        /// </summary>
        private readonly QuoteWorkflowPersistence _persistence;
        private readonly ILogger<QuoteWorflowService> _logger;

        public QuoteWorflowService(QuoteWorkflowPersistence persistence, ILogger<QuoteWorflowService> logger)
        {
            _persistence = persistence;
            _logger = logger;
        }

        public ServiceResponse<List<string>> GetCompletedSteps(ServiceRequest<string> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // Null, empty or whitespace-only IDs throw here, outside the try, so they reach the
            // caller as ArgumentException; nameof makes the reported parameter name "RequestData".
            if (string.IsNullOrWhiteSpace(request.RequestData))
            {
                throw new ArgumentException("RequestId cannot be empty", nameof(request.RequestData));
            }

            var response = new ServiceResponse<List<string>>();
            try
            {
                var requestId = request.RequestData;
                // The list reference persistence returns is placed on the response as is, with no
                // filtering or copying.
                response.ResponseData = _persistence.GetCompletedSteps(requestId);
            }
            catch (Exception ex)
            {
                if(ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }
                response.AddError(ex.Message);
            }
            return response;
        }

        public ServiceResponse<List<QuoteWorkflowStep>> GetAllSteps(ServiceRequest<string> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            // Same guard as GetCompletedSteps: a request ID of "   " throws before any persistence
            // call is made.
            if (string.IsNullOrWhiteSpace(request.RequestData))
            {
                throw new ArgumentException("RequestId cannot be empty", nameof(request.RequestData));
            }

            var response = new ServiceResponse<List<QuoteWorkflowStep>>();
            try
            {
                var requestId = request.RequestData;
                // Unlike GetCompletedSteps, which yields step IDs as strings, this yields full
                // QuoteWorkflowStep objects for the request.
                response.ResponseData = _persistence.GetAllSteps(requestId);
            }
            catch(Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }
                response.AddError(ex.Message);
            }

            return response;
        }

        public ServiceResponse<string> TryBeginStep(ServiceRequest<StepIdentifier> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            // Each ID is checked separately so the message says which one was empty; these
            // exceptions carry no parameter name.
            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse<string>();
            try
            {
                // The result is a state string from persistence rather than a bool; this service
                // does not interpret it, so callers decide from that value whether to proceed with
                // the step.
                response.ResponseData = _persistence.TryBeginStep(request.RequestData.RequestId, request.RequestData.StepId);

                // Logged only after persistence returns, so a failed call takes the catch path
                // below and produces no information entry.
                _logger.LogInformation("TryBeginStep result for step {StepId} on request {RequestId}: {StepState}",
                    request.RequestData.StepId,
                    request.RequestData.RequestId,
                    response.ResponseData);
            }
            catch (Exception ex)
            {
                // Service exceptions skip the log but still put their message on the response, as
                // in every method of this class.
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Checks whether a specific step is currently processing
        /// </summary>
        [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
        public ServiceResponse<bool> IsStepProcessing(ServiceRequest<StepIdentifier> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse<bool>();
            try
            {
                // A caller combining this with IsStepCompleted and MarkStepStarted makes three
                // separate persistence calls, and this class holds no lock between them, so the
                // step's state can change between the checks.
                response.ResponseData = _persistence.IsStepProcessing(request.RequestData.RequestId, request.RequestData.StepId);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Checks whether a specific step has been completed
        /// </summary>
        [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
        public ServiceResponse<bool> IsStepCompleted(ServiceRequest<StepIdentifier> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse<bool>();
            try
            {
                // On failure ResponseData is not assigned here, so callers should check the
                // response errors before relying on the bool.
                response.ResponseData = _persistence.IsStepCompleted(request.RequestData.RequestId, request.RequestData.StepId);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Marks a step as started for a given request
        /// </summary>
        [Obsolete("Use TryBeginStep instead, which combines IsStepCompleted, IsStepProcessing, and MarkStepStarted into a single atomic SQL operation.")]
        public ServiceResponse MarkStepStarted(ServiceRequest<StepIdentifier> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse();
            try
            {
                // The information entry follows this call, so no start is logged if persistence
                // throws.
                _persistence.MarkStepStarted(request.RequestData.RequestId, request.RequestData.StepId);

                _logger.LogInformation("Step {StepId} started for request {RequestId}",
                    request.RequestData.StepId, request.RequestData.RequestId);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Marks a step as completed for a given request
        /// </summary>
        public ServiceResponse MarkStepCompleted(ServiceRequest<StepIdentifier> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse();
            try
            {
                // Records completion only; nothing in this method checks that the step was begun
                // first, so call order is left to the caller.
                _persistence.MarkStepCompleted(request.RequestData.RequestId, request.RequestData.StepId);
                
                _logger.LogInformation("Step {StepId} completed for request {RequestId}", 
                    request.RequestData.StepId, request.RequestData.RequestId);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Marks a step as failed for a given request
        /// </summary>
        public ServiceResponse MarkStepFailed(ServiceRequest<StepFailureInfo> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse();
            try
            {
                // Only null falls back to "Unknown error"; an empty string is passed through and
                // stored as is.
                var errorMessage = request.RequestData.ErrorMessage ?? "Unknown error";
                _persistence.MarkStepFailed(request.RequestData.RequestId, request.RequestData.StepId, errorMessage);
                
                // Warning level marks a step failure that was recorded; a failure to record it
                // goes to the error log in the catch instead, unless it is a service exception.
                _logger.LogWarning("Step {StepId} failed for request {RequestId}: {ErrorMessage}", 
                    request.RequestData.StepId, request.RequestData.RequestId, errorMessage);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Upserts a step in the workflow
        /// </summary>
        public ServiceResponse UpsertStep(ServiceRequest<QuoteWorkflowStep> request)
        {
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(request.RequestData, nameof(request.RequestData));

            if (string.IsNullOrWhiteSpace(request.RequestData.RequestId))
            {
                throw new ArgumentException("RequestId cannot be empty");
            }

            if (string.IsNullOrWhiteSpace(request.RequestData.StepId))
            {
                throw new ArgumentException("StepId cannot be empty");
            }

            var response = new ServiceResponse();
            try
            {
                // The whole QuoteWorkflowStep is handed to persistence, so fields beyond the two
                // checked IDs, such as Status, are written without any validation in this class.
                _persistence.UpsertStep(request.RequestData);
                
                // Status is read from the request, not from the store, so the log shows the value
                // that was sent.
                _logger.LogInformation("Step {StepId} upserted for request {RequestId} with status {Status}", 
                    request.RequestData.StepId, request.RequestData.RequestId, request.RequestData.Status);
            }
            catch (Exception ex)
            {
                if (ex.IsServiceException() == false)
                {
                    _logger.LogError(ex, ex.Message);
                }

                response.AddError(ex.Message);
            }

            return response;
        }
    }
}
