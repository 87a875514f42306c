/*
 * Turns agency notification rows from AgencyNotificationProvider into entities and puts a cache in
 * front of the reads. Each read tries the cache first. On a miss it builds entities from the
 * returned DataTable and stores them, but empty or missing results are returned without being
 * cached. Writes go straight to the provider. Insert touches no cache key, while update, archive,
 * delete and mark-as-read each remove the keys their change affects.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    /// <summary>
    /// Data access for agency notifications, with reads cached in the "AgencyNotifications" region;
    /// single items are keyed by bare id and agent lists by "officeCode_{code}_{agentId}_list".
    /// </summary>
    public class AgencyNotificationPersistence : AbstractPersistence, IAgencyNotificationPersistence
    {
        private readonly AgencyNotificationProvider _notificationProvider;

        public AgencyNotificationPersistence(ICacheProvider cache, AgencyNotificationProvider notificationProvider)
            : base(cache)
        {
            _notificationProvider = notificationProvider;
        }

        protected override string CacheRegion => "AgencyNotifications";

        /// <summary>
        /// Each column is copied only when IsNullOrMissing does not flag it. A query that leaves a
        /// column out, or returns NULL in it, leaves that property at the entity's default instead
        /// of throwing.
        /// </summary>
        private AgencyNotification BuildNotification(DataRow row)
        {
            AgencyNotification output = new AgencyNotification();
            if (!row.IsNullOrMissing("NotificationId")) output.NotificationId = row.Field<int>("NotificationId");
            if (!row.IsNullOrMissing("Title")) output.Title = row.Field<string>("Title");
            if (!row.IsNullOrMissing("UserId")) output.UserId = row.Field<int>("UserId");
            if (!row.IsNullOrMissing("Message")) output.Message = row.Field<string>("Message");
            if (!row.IsNullOrMissing("ExpirationDate")) output.ExpirationDate = row.Field<System.DateTimeOffset>("ExpirationDate");
            if (!row.IsNullOrMissing("IsArchived")) output.IsArchived = row.Field<bool>("IsArchived");
            if (!row.IsNullOrMissing("IsDraft")) output.IsDraft = row.Field<bool>("IsDraft");
            if (!row.IsNullOrMissing("IsDeleted")) output.IsDeleted = row.Field<bool>("IsDeleted");
            if (!row.IsNullOrMissing("DateAdded")) output.DateAdded = row.Field<System.DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified")) output.LastModified = row.Field<System.DateTimeOffset>("LastModified");
            if (!row.IsNullOrMissing("AllOffices")) output.AllOffices = row.Field<bool>("AllOffices");
            if (!row.IsNullOrMissing("FirstRead")) output.FirstRead = row.Field<bool>("FirstRead");
            if (!row.IsNullOrMissing("ProducerCodeList")) output.ProducerCodeList = row.Field<string>("ProducerCodeList");
            return output;
        }

        /// <summary>
        /// Starts from BuildNotification and adds the per-agent read columns on top, so an agent
        /// list carries every plain notification field plus read state; ReadDate and AgentId are
        /// read as nullable types.
        /// </summary>
        private AgencyNotification BuildNotificationWithReadStatus(DataRow row)
        {
            AgencyNotification output = BuildNotification(row);
            if (!row.IsNullOrMissing("IsRead")) output.IsRead = row.Field<bool>("IsRead");
            if (!row.IsNullOrMissing("ReadDate")) output.ReadDate = row.Field<System.DateTimeOffset?>("ReadDate");
            if (!row.IsNullOrMissing("AgentId")) output.AgentId = row.Field<int?>("AgentId");
            return output;
        }

        public PageSet<AgencyNotification> LoadAgencyNotifications(NotificationFilter filter)
        {
            // The key holds the filter's values, so equal filters share an entry in every process.
            string cacheKey = $"LoadAgencyNotifications({JsonSerializer.Serialize(filter)})";
            PageSet<AgencyNotification> output = FromCache<PageSet<AgencyNotification>>(cacheKey);
            if (output != null) return output;

            DataTable notifications = _notificationProvider.LoadAgencyNotifications(
                filter.IncludeArchived,
                filter.IncludeDrafts,
                filter.TitleSearch,
                filter.StartDate,
                filter.EndDate,
                filter.Page,
                filter.PageSize);

            // The blank page is built before the rows are checked, so an empty or null table still
            // returns a non-null PageSet with Page, PageCount and RecordCount at 0. That result
            // returns before ToCache, so it is never cached.
            output = new PageSet<AgencyNotification>();
            output.Page = 0;
            output.PageSize = filter.PageSize;
            output.PageCount = 0;
            output.RecordCount = 0;
            output.List = new List<AgencyNotification>();

            if (notifications.IsNullOrEmpty()) return output;

            output.List.AddRange(notifications.AsEnumerable().Select(BuildNotification));
            output.Page = filter.Page;
            output.PageSize = filter.PageSize;
            // The total comes from the first row's TotalCount column, since the table holds only
            // one page of rows; the provider must supply that column.
            output.RecordCount = notifications.Rows[0].Field<int>("TotalCount");
            // Pages are rounded up in decimal: 45 records at a PageSize of 20 gives 2.25, so 3
            // pages. PageSize must be above zero, as decimal division by zero throws, and
            // Convert.ToInt16 throws once the count passes 32767.
            output.PageCount = (int)System.Convert.ToInt16(System.Math.Ceiling(System.Convert.ToDecimal(output.RecordCount) / output.PageSize));
            // A short lifetime of 5 lets paged lists drift from inserts, since only updates,
            // archives and deletes remove these keys.
            ToCache(cacheKey, output, 5);

            return output;
        }

        public AgencyNotification GetNotificationById(int notificationId)
        {
            // The key is the id alone, e.g. 42 becomes "42", the same key the write methods
            // remove.
            string cacheKey = $"{notificationId}";
            AgencyNotification output = FromCache<AgencyNotification>(cacheKey);
            if (output != null) return output;

            DataTable notification = _notificationProvider.GetAgencyNotificationById(notificationId);
            // An unknown id returns null and is not cached, so repeated lookups of it reach the
            // provider each time.
            if (notification.IsNullOrEmpty()) return null;

            output = BuildNotification(notification.Rows[0]);
            ToCache(cacheKey, output);

            return output;
        }

        /// <summary>
        /// Removes no cache key, so cached agent lists, like the paged ones, can miss the new
        /// notice until an update, archive or delete clears the region. Null Title and Message are
        /// sent as empty strings, and the new id is written back onto the passed entity as well as
        /// returned.
        /// </summary>
        public int InsertNotification(AgencyNotification notification)
        {
            int notificationId = _notificationProvider.InsertAgencyNotification(
                notification.Title ?? string.Empty,
                notification.Message ?? string.Empty,
                notification.ExpirationDate,
                notification.IsArchived,
                notification.IsDraft,
                notification.UserId,
                notification.AllOffices,
                notification.FirstRead,
                notification.ProducerCodeList);
            notification.NotificationId = notificationId;
            return notificationId;
        }

        /// <summary>
        /// The cached copy is dropped before the write so a later read reloads from the database;
        /// after it the whole region goes, since any agent's office list may hold the notice.
        /// </summary>
        public void UpdateNotification(AgencyNotification notification)
        {
            string cacheKey = $"{notification.NotificationId}";
            RemoveItem(cacheKey);
            _notificationProvider.UpdateAgencyNotification(
                notification.NotificationId,
                notification.Title ?? string.Empty,
                notification.Message ?? string.Empty,
                notification.ExpirationDate,
                notification.IsArchived,
                notification.IsDraft,
                notification.UserId,
                notification.AllOffices,
                notification.FirstRead,
                notification.ProducerCodeList);
            RemoveAll();
        }

        public void ArchiveNotification(int notificationId)
        {
            string cacheKey = $"{notificationId}";
            RemoveItem(cacheKey);
            _notificationProvider.ArchiveAgencyNotification(notificationId);
            // Every agent's office list may hold the notice, so the whole region goes.
            RemoveAll();
        }

        public void DeleteNotification(int notificationId)
        {
            string cacheKey = $"{notificationId}";
            RemoveItem(cacheKey);
            // Same order as ArchiveNotification: the item key is dropped before the delete and the
            // whole region after it, so no cached list keeps the removed notice.
            _notificationProvider.DeleteAgencyNotification(notificationId);
            RemoveAll();
        }

        /// <summary>
        /// Clears both the single item and the agent's list, since the list holds read status.
        /// </summary>
        public void MarkNotificationAsRead(int notificationId, string officeCode, int agentId)
        {
            string cacheKey = $"{notificationId}";
            RemoveItem(cacheKey);
            // This key must match the format built in LoadAgencyNotificationsForAgent exactly;
            // office "A1" and agent 7 give "officeCode_A1_7_list". Other agents' lists for the
            // same office hold their own read status and are left alone.
            string cacheKey1 = "officeCode_" + officeCode + "_" + agentId + "_list";
            RemoveItem(cacheKey1);
            // Paged lists are not cleared; they are built without the IsRead, ReadDate and AgentId
            // columns.
            _notificationProvider.MarkNotificationAsRead(notificationId, officeCode, agentId);
        }

        public List<AgencyNotification> LoadAgencyNotificationsForAgent(int agentId, string officeCode)
        {
            // The key holds the agent too, since the list carries that agent's read status.
            string cacheKey = "officeCode_" + officeCode + "_" + agentId + "_list";
            List<AgencyNotification> output = FromCache<List<AgencyNotification>>(cacheKey);

            if (output != null) return output;

            DataTable notifications = _notificationProvider.LoadAgencyNotificationsForAgentId(agentId, officeCode);

            // An empty result returns a fresh list without caching it, so an agent with nothing to
            // show queries the provider on every call.
            if (notifications.IsNullOrEmpty()) return new List<AgencyNotification>();

            output = notifications.AsEnumerable().Select(BuildNotificationWithReadStatus).ToList();
            ToCache(cacheKey, output);

            return output;
        }
    }
}
