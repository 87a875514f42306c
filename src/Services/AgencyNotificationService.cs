/*
 * Exposes reads and writes of agency notifications as ServiceResponse objects and hands all
 * storage work to the injected persistence object. Each public method builds an empty response and
 * checks its request arguments inside a try block. It then calls one persistence method and puts
 * any result in ResponseData. Any exception, from an argument check or from persistence, is logged
 * and added to the response as an error message, so callers look for errors on the response
 * instead of catching exceptions.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Persistence;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Services;
using CysaRio.Quoting.Framework.Interfaces;
using CysaRio.Quoting.Framework.Services;
using CysaRio.Quoting.Framework.Entities;
using Microsoft.Extensions.Logging;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public class AgencyNotificationService : IAgencyNotificationService
    {
        private readonly ILogger<AgencyNotificationService> _logger;
        /// <summary>
        /// All reads and writes go through this object; the service itself adds only argument
        /// checks and error wrapping.
        /// </summary>
        private readonly IAgencyNotificationPersistence _persistence;

        public AgencyNotificationService(
            ILogger<AgencyNotificationService> logger,
            IAgencyNotificationPersistence persistence,
            IAgencyService agencyService,
            AgencyService officeService)
        {
            _logger = logger;
            _persistence = persistence;
        }

        /// <summary>
        /// Get all notifications with pagination.
        /// </summary>
        /// <param name="request">The service request containing the notification filter.</param>
        /// <returns>A paged set of agency notifications.</returns>
        public ServiceResponse<PageSet<AgencyNotification>> GetNotifications(ServiceRequest<NotificationFilter> request)
        {
            // The response is created before the try so the catch block can add errors to it, and
            // the same object is returned on success and on failure.
            var response = new ServiceResponse<PageSet<AgencyNotification>>();
            try
            {
                // A null filter is rejected before it reaches persistence. nameof yields only
                // "RequestData", so that is the name carried in the error message.
                if (request.RequestData == null)
                    throw new ArgumentNullException(nameof(request.RequestData));

                // Paging and filtering happen in persistence; the page set is passed through
                // unchanged.
                var notifications = _persistence.LoadAgencyNotifications(request.RequestData);
                response.ResponseData = notifications;
            }
            catch (Exception ex)
            {
                // Logging the exception object keeps the stack trace in the log, while the caller
                // gets only the message text.
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Get a single notification by ID.
        /// </summary>
        /// <param name="request">The service request containing the notification ID.</param>
        /// <returns>The requested agency notification.</returns>
        public ServiceResponse<AgencyNotification> GetNotificationById(ServiceRequest<int> request)
        {
            var response = new ServiceResponse<AgencyNotification>();
            try
            {
                // IDs must be positive, so 0 or -5 fail here with an out-of-range error and no
                // persistence call.
                if (request.RequestData <= 0)
                    throw new ArgumentOutOfRangeException(nameof(request.RequestData));

                var notification = _persistence.GetNotificationById(request.RequestData);
                // A missing row comes back as null and is turned into an error, so a caller asking
                // for ID 42 gets "Notification with ID 42 not found" instead of a response with
                // null data and no error.
                if (notification == null)
                    throw new Exception($"Notification with ID {request.RequestData} not found");
                
                response.ResponseData = notification;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Create or update an agency notification.
        /// </summary>
        /// <param name="request">The service request containing the notification to save.</param>
        /// <returns>The saved agency notification with its ID.</returns>
        public ServiceResponse<AgencyNotification> SaveNotification(ServiceRequest<AgencyNotification> request)
        {
            var response = new ServiceResponse<AgencyNotification>();
            try
            {
                if (request.RequestData == null)
                    throw new ArgumentNullException(nameof(request.RequestData));

                var notification = request.RequestData;
                
                // An ID of 0 marks a new notification; any other value, including a negative one,
                // is sent to update.
                if (notification.NotificationId == 0)
                {
                    // Insert new notification
                    int newId = _persistence.InsertNotification(notification);
                    // A non-positive key from the insert counts as failure. If the insert returns
                    // 57, NotificationId is set to 57 on the same object the caller passed in, and
                    // that object is returned.
                    if (newId <= 0)
                        throw new Exception("Failed to insert notification");
                    notification.NotificationId = newId;
                }
                else
                {
                    // Update existing notification
                    _persistence.UpdateNotification(notification);
                }

                // After an update the request object is returned as it was passed; nothing is
                // reloaded from storage.
                response.ResponseData = notification;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Archive a notification.
        /// </summary>
        /// <param name="request">The service request containing the notification ID to archive.</param>
        public ServiceResponse ArchiveNotification(ServiceRequest<int> request)
        {
            var response = new ServiceResponse();
            try
            {
                // Archive and delete use the same positive-ID rule. Their responses carry no data,
                // so success means the response holds no error.
                if (request.RequestData <= 0)
                    throw new ArgumentOutOfRangeException(nameof(request.RequestData));
                
                _persistence.ArchiveNotification(request.RequestData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Delete a notification.
        /// </summary>
        /// <param name="request">The service request containing the notification ID to delete.</param>
        public ServiceResponse DeleteNotification(ServiceRequest<int> request)
        {
            var response = new ServiceResponse();
            try
            {
                if (request.RequestData <= 0)
                    throw new ArgumentOutOfRangeException(nameof(request.RequestData));
                
                _persistence.DeleteNotification(request.RequestData);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Mark a notification as read for a specific agency and agent.
        /// </summary>
        /// <param name="request">The service request containing the notification ID, office code, and agent ID.</param>
        public ServiceResponse MarkNotificationAsRead(ServiceRequest<MarkNotificationAsReadRequest> request)
        {
            var response = new ServiceResponse();
            try
            {
                if (request.RequestData == null)
                    throw new ArgumentNullException(nameof(request.RequestData));

                // The checks run in this order and the first failure ends the method, so a request
                // with both a zero notification ID and a blank office code reports only the
                // notification ID.
                if (request.RequestData.NotificationId <= 0)
                    throw new ArgumentOutOfRangeException(nameof(request.RequestData.NotificationId));

                // Empty and whitespace-only office codes are rejected as well, reported as
                // ArgumentNullException.
                if (string.IsNullOrWhiteSpace(request.RequestData.OfficeCode))
                    throw new ArgumentNullException(nameof(request.RequestData.OfficeCode));

                if (request.RequestData.AgentId <= 0)
                    throw new ArgumentOutOfRangeException(nameof(request.RequestData.AgentId));

                // Persistence receives the notification ID, office code and agent ID in that
                // order, while the agent lookup below takes the agent ID first.
                _persistence.MarkNotificationAsRead(
                    request.RequestData.NotificationId,
                    request.RequestData.OfficeCode,
                    request.RequestData.AgentId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Get notifications for a specific agent in an agency.
        /// </summary>
        /// <param name="request">The service request containing the agent ID and office code.</param>
        /// <returns>A list of agency notifications.</returns>
        public ServiceResponse<List<AgencyNotification>> GetNotificationsForAgent(ServiceRequest<GetAgentNotificationsRequest> request)
        {
            var response = new ServiceResponse<List<AgencyNotification>>();
            try
            {
                if (request.RequestData == null)
                    throw new ArgumentNullException(nameof(request.RequestData));

                // Here the agent ID is checked before the office code, the reverse of the order in
                // MarkNotificationAsRead.
                if (request.RequestData.AgentId <= 0)
                    throw new ArgumentOutOfRangeException(nameof(request.RequestData.AgentId));

                if (string.IsNullOrWhiteSpace(request.RequestData.OfficeCode))
                    throw new ArgumentNullException(nameof(request.RequestData.OfficeCode));

                // The list is returned as loaded, with no paging, unlike GetNotifications.
                var notifications = _persistence.LoadAgencyNotificationsForAgent(request.RequestData.AgentId, request.RequestData.OfficeCode);

                response.ResponseData = notifications;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                response.AddError(ex.Message);
            }

            return response;
        }
    }
}
