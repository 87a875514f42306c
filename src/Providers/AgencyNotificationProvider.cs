/*
 * Wraps the agency notification stored procedures in the Portal schema, with one method per
 * procedure, on top of the SqlDataHelper base. Every method follows the same path. NewSproc builds
 * a command named after the procedure, and AddParameter attaches each argument with an explicit
 * SQL type. The command then runs through FillTable for row sets, ExecuteScalar<int> for a single
 * value, or ExecuteNonQuery when nothing comes back. The only state held here is the
 * ConnectionString set by the constructor, so calls are independent and need no particular order.
 */
using System;
using System.Data;
using CysaRio.Helpers.Data;
using Microsoft.Data.SqlClient;

namespace CysaRio.AgencyPortal.Logic.Providers
{
    /// <summary>
    /// Handles all database interactions for agency notifications.
    /// </summary>
    public class AgencyNotificationProvider : SqlDataHelper
    {
        /// <summary>
        /// The connection string is stored on the base class and used by the parameterless
        /// NewConnection. Nothing is opened or checked here, so a bad string only fails when a
        /// command runs.
        /// </summary>
        public AgencyNotificationProvider(string connectionString)
        {
            ConnectionString = connectionString;
        }

        #region SqlDataHelper implementation (required by base)

        /// <summary>
        /// Builds a connection from the given string without storing it and without opening it, so
        /// the stored ConnectionString stays unchanged for later calls.
        /// </summary>
        public override SqlConnection NewConnection(string connectionString) => new SqlConnection(connectionString);
        /// <summary>
        /// Returns a new connection for the stored ConnectionString; like the overload above, it
        /// comes back unopened.
        /// </summary>
        public override SqlConnection NewConnection() => new SqlConnection(ConnectionString);

        #endregion

        public DataTable GetAllAgencies()
        {
            using SqlCommand cmd = NewSproc("[Portal].[GetAllAgencies]");
            // Takes no parameters; the whole result of the procedure comes back as one DataTable.
            return FillTable(cmd);
        }

        /// <summary>
        /// Load paged notifications, optionally filter by title and date range.
        /// </summary>
        public DataTable LoadAgencyNotifications(bool includeArchived, bool includeDrafts, string? titleSearch, DateTimeOffset? startDate, DateTimeOffset? endDate, int page, int pageSize)
        {
            using SqlCommand cmd = NewSproc("[Portal].[LoadAgencyNotifications]");
            // Each parameter name here must match a parameter the procedure declares.
            AddParameter(cmd, "@IncludeArchived", SqlDbType.Bit, includeArchived);
            AddParameter(cmd, "@IncludeDrafts", SqlDbType.Bit, includeDrafts);
            // titleSearch, startDate and endDate are nullable and are handed to AddParameter
            // unchanged; how an absent filter reaches the procedure depends on that helper.
            AddParameter(cmd, "@TitleSearch", SqlDbType.NVarChar, titleSearch);
            AddParameter(cmd, "@StartDate", SqlDbType.DateTimeOffset, startDate);
            AddParameter(cmd, "@EndDate", SqlDbType.DateTimeOffset, endDate);
            // page and pageSize are passed through without range checks, so zero or negative
            // values reach the procedure as given, and any paging is computed there.
            AddParameter(cmd, "@Page", SqlDbType.Int, page);
            AddParameter(cmd, "@PageSize", SqlDbType.Int, pageSize);
            return FillTable(cmd);
        }

        /// <summary>
        /// Get a notification by its ID.
        /// </summary>
        public DataTable GetAgencyNotificationById(int notificationId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[GetAgencyNotificationById]");
            AddParameter(cmd, "@NotificationId", SqlDbType.Int, notificationId);
            return FillTable(cmd);
        }

        /// <summary>
        /// Insert a new notification and return the new NotificationId.
        /// </summary>
        public int InsertAgencyNotification(string title, string message, DateTimeOffset expirationDate, bool isArchived, bool isDraft, int userId,
            bool allOffices, bool firstRead, string prodcuerCodeList)
        {
            using SqlCommand cmd = NewSproc("[Portal].[InsertAgencyNotification]");
            // Arguments are added with the same names, types and order as in
            // UpdateAgencyNotification, minus the id; keep the two methods in step when the
            // procedure signatures change.
            AddParameter(cmd, "@Title", SqlDbType.NVarChar, title);
            AddParameter(cmd, "@Message", SqlDbType.NVarChar, message);
            AddParameter(cmd, "@ExpirationDate", SqlDbType.DateTimeOffset, expirationDate);
            AddParameter(cmd, "@IsArchived", SqlDbType.Bit, isArchived);
            AddParameter(cmd, "@IsDraft", SqlDbType.Bit, isDraft);
            AddParameter(cmd, "@UserId", SqlDbType.Int, userId);
            AddParameter(cmd, "@AllOffices", SqlDbType.Bit, allOffices);
            AddParameter(cmd, "@FirstRead", SqlDbType.Bit, firstRead);
            // The producer code list is sent as one VarChar string, unlike the NVarChar text
            // fields, so its list format is whatever the caller and the procedure agree on.
            AddParameter(cmd, "@ProducerCodeList", SqlDbType.VarChar, prodcuerCodeList);

            // The new NotificationId is the scalar result of the procedure, converted to int by
            // ExecuteScalar<int>.
            return ExecuteScalar<int>(cmd);
        }

        /// <summary>
        /// Update an existing notification.
        /// </summary>
        public void UpdateAgencyNotification(int notificationId, string title, string message, DateTimeOffset expirationDate, bool isArchived, bool isDraft, int userId,
            bool allOffices, bool firstRead, string prodcuerCodeList)
        {
            using SqlCommand cmd = NewSproc("[Portal].[UpdateAgencyNotification]");
            AddParameter(cmd, "@NotificationId", SqlDbType.Int, notificationId);
            AddParameter(cmd, "@Title", SqlDbType.NVarChar, title);
            AddParameter(cmd, "@Message", SqlDbType.NVarChar, message);
            AddParameter(cmd, "@ExpirationDate", SqlDbType.DateTimeOffset, expirationDate);
            AddParameter(cmd, "@IsArchived", SqlDbType.Bit, isArchived);
            AddParameter(cmd, "@IsDraft", SqlDbType.Bit, isDraft);
            AddParameter(cmd, "@UserId", SqlDbType.Int, userId);
            AddParameter(cmd, "@AllOffices", SqlDbType.Bit, allOffices);
            AddParameter(cmd, "@FirstRead", SqlDbType.Bit, firstRead);
            AddParameter(cmd, "@ProducerCodeList", SqlDbType.VarChar, prodcuerCodeList);

            // No result is read, so an id that matches no row is not reported back to the caller.
            ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Archive a notification.
        /// </summary>
        public void ArchiveAgencyNotification(int notificationId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[ArchiveAgencyNotification]");
            AddParameter(cmd, "@NotificationId", SqlDbType.Int, notificationId);
            ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Uses its own procedure, separate from ArchiveAgencyNotification above, and returns no
        /// row count.
        /// </summary>
        public void DeleteAgencyNotification(int notificationId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[DeleteAgencyNotification]");
            AddParameter(cmd, "@NotificationId", SqlDbType.Int, notificationId);
            ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Mark a notification as read for the specified office.
        /// </summary>
        public void MarkNotificationAsRead(int notificationId, string officeCode, int agentId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[MarkNotificationAsRead]");
            AddParameter(cmd, "@NotificationId", SqlDbType.Int, notificationId);
            // The read is recorded against an office code string and an agent id, whereas
            // GetUnreadNotificationCount below takes a numeric office id and a user id.
            AddParameter(cmd, "@OfficeCode", SqlDbType.VarChar, officeCode);
            AddParameter(cmd, "@AgentId", SqlDbType.Int, agentId);
            ExecuteNonQuery(cmd);
        }

        /// <summary>
        /// Retrieve count of unread notifications for the specified office and user.
        /// </summary>
        public int GetUnreadNotificationCount(int officeId, int userId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[GetUnreadNotificationCount]");
            AddParameter(cmd, "@OfficeId", SqlDbType.Int, officeId);
            AddParameter(cmd, "@UserId", SqlDbType.Int, userId);
            // The count is the scalar the procedure returns, converted to int.
            return ExecuteScalar<int>(cmd);
        }

        /// <summary>
        /// Gets the list of notification recipients.
        /// </summary>
        public DataTable GetNotificationRecipients(int notificationId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[GetNotificationRecipients]");
            AddParameter(cmd, "@NotificationId", SqlDbType.Int, notificationId);
            return FillTable(cmd);
        }

        public DataTable GetUserNotifications(int userId)
        {
            using SqlCommand cmd = NewSproc("[Portal].[GetUserNotifications]");
            AddParameter(cmd, "@UserId", SqlDbType.Int, userId);
            return FillTable(cmd);
        }

        /// <summary>
        /// Load agency notifications available for the given agent.
        /// </summary>
        public DataTable LoadAgencyNotificationsForAgentId(int agentId, string officeCode)
        {
            using SqlCommand cmd = NewSproc("[Portal].[LoadAgencyNotificationsForAgentId]");
            // Like MarkNotificationAsRead, this identifies the office by its VarChar code rather
            // than a numeric id.
            AddParameter(cmd, "@AgentId", SqlDbType.Int, agentId);
            AddParameter(cmd, "@OfficeCode", SqlDbType.VarChar, officeCode);
            return FillTable(cmd);
        }
    }
}
