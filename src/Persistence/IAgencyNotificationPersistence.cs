/*
 * Persistence contract for agency notifications. It offers paged loading by filter, lookup by id,
 * an insert that returns an int, update, archive and delete. It also marks a notification read per
 * office code and agent id, and loads an unpaged list for one agent.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.Helpers.Data;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
	public interface IAgencyNotificationPersistence
	{
		PageSet<AgencyNotification> LoadAgencyNotifications(NotificationFilter filter);
		AgencyNotification GetNotificationById(int notificationId);
		int InsertNotification(AgencyNotification notification);
		void UpdateNotification(AgencyNotification notification);
		void ArchiveNotification(int notificationId);
		void DeleteNotification(int notificationId);
		void MarkNotificationAsRead(int notificationId, string officeCode, int agentId);
		List<AgencyNotification> LoadAgencyNotificationsForAgent(int agentId, string officeCode);
	}
}
