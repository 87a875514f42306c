/*
 * Stores watchlist entries, each a person recorded with name, address, license, birth date, reason
 * code and notes. Single entries and the full list are cached under fixed keys. Insert, update and
 * delete call the provider and then drop the cache keys they affect, so the next read refetches.
 * Searches and driver-match lookups always go to the provider. One row builder is shared by reads
 * and searches.
 */
using CysaRio.AgencyPortal.Logic.Entities;
using CysaRio.AgencyPortal.Logic.Providers;
using CysaRio.Helpers.Data;
using CysaRio.Helpers.Extensions;
using CysaRio.Helpers.PortalLogic.Persistence;
using System;
using System.Collections.Generic;
using System.Data;

namespace CysaRio.AgencyPortal.Logic.Persistence
{
    public class WatchlistPersistence : AbstractPersistence
    {

        private readonly WatchlistProvider provider;


        // Cache keys
        private const string WATCHLIST_ALL_KEY = "WatchlistAll";
        /// <summary>
        /// An id is appended to this, so the entry with id 42 is cached as WatchlistById_42.
        /// </summary>
        private const string WATCHLIST_BY_ID_KEY = "WatchlistById";

        public WatchlistPersistence(WatchlistProvider provider, ICacheProvider cache) : base(cache)
        {

            this.provider = provider;
        }

        protected override string CacheRegion => "WatchlistPersistence";

        /// <summary>
        /// Each column is copied only when IsNullOrMissing lets it through; otherwise the property
        /// keeps the value of a new Watchlist.
        /// </summary>
        private Watchlist BuildWatchlist(DataRow row)
        {
            Watchlist response = new Watchlist();

            if (!row.IsNullOrMissing("WatchlistId")) response.WatchlistId = row.Field<int>("WatchlistId");
            if (!row.IsNullOrMissing("FirstName")) response.FirstName = row.Field<string?>("FirstName");
            if (!row.IsNullOrMissing("LastName")) response.LastName = row.Field<string?>("LastName");
            if (!row.IsNullOrMissing("MiddleName")) response.MiddleName = row.Field<string?>("MiddleName");
            if (!row.IsNullOrMissing("Address")) response.Address = row.Field<string?>("Address");
            if (!row.IsNullOrMissing("DriverLicenseNumber")) response.DriverLicenseNumber = row.Field<string?>("DriverLicenseNumber");
            if (!row.IsNullOrMissing("DateOfBirth")) response.DateOfBirth = row.Field<DateTime>("DateOfBirth");
            if (!row.IsNullOrMissing("ReasonCodeId")) response.ReasonCodeId = row.Field<int>("ReasonCodeId");
            if (!row.IsNullOrMissing("Notes")) response.Notes = row.Field<string?>("Notes");
            if (!row.IsNullOrMissing("DateAdded")) response.DateAdded = row.Field<DateTimeOffset>("DateAdded");
            if (!row.IsNullOrMissing("LastModified")) response.LastModified = row.Field<DateTimeOffset>("LastModified");
            if (!row.IsNullOrMissing("IsDeleted")) response.IsDeleted = row.Field<bool>("IsDeleted");


            return response;
        }

        public int SaveWatchlist(Watchlist watchlist)
        {
            ArgumentNullException.ThrowIfNull(watchlist, nameof(watchlist));

            int newId = provider.InsertWatchlist(
                watchlist.FirstName,
                watchlist.LastName,
                watchlist.MiddleName,
                watchlist.Address,
                watchlist.DriverLicenseNumber,
                watchlist.DateOfBirth,
                watchlist.ReasonCodeId,
                watchlist.Notes);
            // Only the full list is dropped, because a lookup that finds nothing caches nothing,
            // so no per-id entry can exist yet for the new id.
            ClearAllWatchlistCache();
            return newId;
        }

        public void UpdateWatchlist(Watchlist watchlist)
        {
            ArgumentNullException.ThrowIfNull(watchlist, nameof(watchlist));

            provider.UpdateWatchlist(
                watchlist.WatchlistId,
                watchlist.FirstName,
                watchlist.LastName,
                watchlist.MiddleName,
                watchlist.Address,
                watchlist.DriverLicenseNumber,
                watchlist.DateOfBirth,
                watchlist.ReasonCodeId,
                watchlist.Notes);
            // The full list holds a copy of this entry too, so both keys are dropped.
            ClearWatchlistCache(watchlist.WatchlistId);
        }

        public void DeleteWatchlist(int watchlistId)
        {
            // Ids of zero or below are rejected before any database call.
            if (watchlistId <= 0)
                throw new ArgumentOutOfRangeException(nameof(watchlistId));

            provider.DeleteWatchlist(watchlistId);
            // The per-id entry goes too, so GetWatchlistById no longer finds the deleted entry.
            ClearWatchlistCache(watchlistId);
        }

        public Watchlist GetWatchlistById(int watchlistId)
        {
            if (watchlistId <= 0)
                throw new ArgumentOutOfRangeException(nameof(watchlistId));

            // Uses the same key that ClearWatchlistCache removes after an update or delete.
            string cacheKey = $"{WATCHLIST_BY_ID_KEY}_{watchlistId}";
            var cached = FromCache<Watchlist>(cacheKey);
            if (cached != null)
                return cached;

            var db = provider.SelectWatchlistById(watchlistId);
            // A missing entry returns null and is not cached, so a later insert with this id is
            // found on the next read.
            if (db.IsNullOrEmpty())
                return null;

            Watchlist watchlist = BuildWatchlist(db.Rows[0]);
            ToCache(cacheKey, watchlist);
            return watchlist;
        }

        public List<Watchlist> GetAllWatchlist()
        {
            string cacheKey = WATCHLIST_ALL_KEY;
            var cachedList = FromCache<List<Watchlist>>(cacheKey);
            // An empty cached list counts as a miss. An empty database result returns a new list
            // without caching, so an empty watchlist is queried on every call.
            if (!cachedList.IsNullOrEmpty())
                return cachedList;

            var db = provider.SelectAllWatchlist();
            if (db.IsNullOrEmpty())
                return new List<Watchlist>();

            var list = new List<Watchlist>();
            foreach (DataRow row in db.Rows)
            {
                Watchlist item = BuildWatchlist(row);
                list.Add(item);
            }

            ToCache(cacheKey, list);
            return list;
        }

        /// <summary>
        /// The results are never cached, so every search reflects current data, including entries
        /// changed since the full list was cached.
        /// </summary>
        public List<Watchlist> SearchWatchlist(string driverLicenseNumber, string firstName, string lastName)
        {
            var db = provider.SearchWatchlist(driverLicenseNumber, firstName, lastName);
            if (db.IsNullOrEmpty())
                return new List<Watchlist>();

            var list = new List<Watchlist>();
            foreach (DataRow row in db.Rows)
            {
                Watchlist item = BuildWatchlist(row);

                list.Add(item);
            }

            return list;
        }

        public List<WatchlistMatchResult> FindMatchesForDriver(string driverLicenseNumber, string firstName,
                                                                string lastName, DateTime? dateOfBirth,
                                                                string address, string middleName = null)
        {
            // middleName defaults to null and is passed to the provider unchanged.
            var db = provider.FindDriverMatches(driverLicenseNumber, firstName, lastName, dateOfBirth,
                                                address, middleName);
            if (db.IsNullOrEmpty())
                return new List<WatchlistMatchResult>();

            var list = new List<WatchlistMatchResult>();
            foreach (DataRow row in db.Rows)
            {
                // WatchlistId is read without a null check, so a null value there throws. A null
                // FieldName becomes empty, and a null MatchType is reported as Exact.
                var match = new WatchlistMatchResult
                {
                    WatchlistId = row.Field<int>("WatchlistId"),
                    FieldName = row.Field<string?>("FieldName") ?? string.Empty,
                    MatchType = row.Field<string?>("MatchType") ?? "Exact"
                };
                list.Add(match);
            }

            return list;
        }

        /// <summary>
        /// Used after update and delete, which can change an existing entry's cached copy and the
        /// list containing it.
        /// </summary>
        private void ClearWatchlistCache(int watchlistId)
        {
            RemoveItem($"{WATCHLIST_BY_ID_KEY}_{watchlistId}");
            RemoveItem(WATCHLIST_ALL_KEY);
        }

        /// <summary>
        /// Used after insert, where only the full list can be stale.
        /// </summary>
        private void ClearAllWatchlistCache()
        {
            RemoveItem(WATCHLIST_ALL_KEY);
        }
    }
}
