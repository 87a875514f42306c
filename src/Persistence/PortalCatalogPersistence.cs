/*
 * Serves watchlist reasons from the portal catalog provider, either as entity objects cached under
 * one fixed key or as the raw DataTable straight from the provider. The list path reads the cache,
 * falls back to the provider, maps each row with BuildWatchlistReason and stores the result. The
 * DataTable path bypasses the cache entirely.
 */
using CysaRio.AgencyPortal.Logic.Catalogs;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.PortalLogic.Persistence;
using CysaRio.Helpers.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class PortalCatalogPersistence : AbstractPersistence
    {
        private readonly PortalCatalogProvider provider;

        private const string WATCHLIST_REASONS_KEY = "WatchlistReasons";

        public PortalCatalogPersistence(PortalCatalogProvider provider, ICacheProvider cache) : base(cache)
        {
            this.provider = provider;
        }

        protected override string CacheRegion => "PortalCatalogPersistence";

        /// <summary>
        /// Builds a WatchlistReason object from a DataRow.
        /// </summary>
        public WatchlistReason BuildWatchlistReason(DataRow row)
        {
            // Only columns that are present and non-null are copied, so a reason built from a row
            // without DateAdded or LastModified keeps the default DateTimeOffset values.
            WatchlistReason reason = new WatchlistReason();

            if (!row.IsNullOrMissing("ReasonCodeId"))
            {
                reason.ReasonCodeId = row.Field<int>("ReasonCodeId");
            }

            if (!row.IsNullOrMissing("Code"))
            {
                reason.Code = row.Field<string>("Code");
            }

            if (!row.IsNullOrMissing("Description"))
            {
                reason.Description = row.Field<string>("Description");
            }

            if (!row.IsNullOrMissing("DateAdded"))
            {
                // Field<DateTimeOffset> expects the column to hold DateTimeOffset values; a column
                // of another date type fails the cast here.
                reason.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            }

            if (!row.IsNullOrMissing("LastModified"))
            {
                reason.LastModified = row.Field<DateTimeOffset>("LastModified");
            }

            if (!row.IsNullOrMissing("IsDeleted"))
            {
                reason.IsDeleted = row.Field<bool>("IsDeleted");
            }

            return reason;
        }

        /// <summary>
        /// Gets all WatchlistReasons as List of WatchlistReason from cache or database.
        /// </summary>
        public List<WatchlistReason> GetAllWatchlistReasons()
        {
            string Key = WATCHLIST_REASONS_KEY;
            List<WatchlistReason> output = FromCache<List<WatchlistReason>>(Key);

            // An empty cached list is treated like a miss and triggers a provider call.
            if (!output.IsNullOrEmpty())
            {
                return output;
            }

            DataTable reasonTable = provider.GetWatchlistReasons();

            // Nothing is cached when the provider returns no rows, so repeated calls keep querying
            // until reasons exist.
            if (reasonTable.IsNullOrEmpty())
            {
                return new List<WatchlistReason>();
            }

            output = reasonTable
                .AsEnumerable()
                .Select(BuildWatchlistReason)
                .ToList();
            ToCache(Key, output);

            return output;
        }

        /// <summary>
        /// Gets all WatchlistReasons as DataTable from the database.
        /// </summary>
        public DataTable GetWatchlistReasonsAsDataTable()
        {
            return provider.GetWatchlistReasons();
        }

        private void ClearWatchlistReasonsCache()
        {
            // Drops the cached list so that the next GetAllWatchlistReasons call reloads it from
            // the provider.
            RemoveItem(WATCHLIST_REASONS_KEY);
        }
    }
}
