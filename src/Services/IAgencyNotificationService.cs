/*
 * Contract for managing agency notifications, from paged and filtered listing through editing and
 * archiving to per-agent retrieval and read tracking. Each call wraps its input in a
 * ServiceRequest and answers with a ServiceResponse, which carries data only where a result comes
 * back.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Services.Requests;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Services;
using System.Collections.Generic;

namespace CysaRio.AgencyPortal.Logic.Services
{
    public interface IAgencyNotificationService
    {
        /// <summary>
        /// Results come back as a PageSet rather than a plain list.
        /// </summary>
        ServiceResponse<PageSet<AgencyNotification>> GetNotifications(ServiceRequest<NotificationFilter> request);
        ServiceResponse<AgencyNotification> GetNotificationById(ServiceRequest<int> request);
        ServiceResponse<AgencyNotification> SaveNotification(ServiceRequest<AgencyNotification> request);
        ServiceResponse DeleteNotification(ServiceRequest<int> request);
        ServiceResponse ArchiveNotification(ServiceRequest<int> request);
        ServiceResponse MarkNotificationAsRead(ServiceRequest<MarkNotificationAsReadRequest> request);
        ServiceResponse<List<AgencyNotification>> GetNotificationsForAgent(ServiceRequest<GetAgentNotificationsRequest> request);
    }
}
