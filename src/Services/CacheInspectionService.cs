using StackExchange.Redis;

namespace CysaRio.AgencyPortal.Logic.Services
{
    /// <summary>
    /// Service for inspecting Redis cache contents remotely.
    /// </summary>
    public class CacheInspectionService
    {
        private readonly IConnectionMultiplexer _redis;

        public CacheInspectionService(IConnectionMultiplexer redis)
        {
            _redis = redis ?? throw new ArgumentNullException(nameof(redis));
        }

        /// <summary>
        /// Gets all keys from the Redis cache with their type, time to live and memory usage.
        /// </summary>
        public List<CacheItemInfo> GetAllCacheItems()
        {
            try
            {
                // Only the first endpoint is scanned, so keys held only on other servers in a
                // cluster or replica set are not listed.
                var endpoint = _redis.GetEndPoints().FirstOrDefault();
                if (endpoint == null)
                {
                    return new List<CacheItemInfo>();
                }

                var server = _redis.GetServer(endpoint);
                if (server == null)
                {
                    return new List<CacheItemInfo>();
                }

                var cacheItems = new List<CacheItemInfo>();
                var database = _redis.GetDatabase();

                // Enumerate all keys, fetched in pages of 250
                var keys = server.Keys(pattern: "*", pageSize: 250);
                foreach (var key in keys)
                {
                    // A key that expires or fails between listing and reading is skipped instead
                    // of aborting the whole listing.
                    try
                    {
                        var ttl = database.KeyTimeToLive(key);
                        var type = database.KeyType(key);
                        var memori = GetKeyMemoryUsage(server, key);

                        cacheItems.Add(new CacheItemInfo
                        {
                            Key = key.ToString(),
                            Type = type.ToString(),
                            TimeToLiveSeconds = ttl?.TotalSeconds ?? -1,
                            MemoryBytes = memori,
                            Status = DetermineStatus(ttl)
                        });
                    }
                    catch
                    {
                        // Skip keys that fail to read
                    }
                }

                // Longest-lived keys come first, and keys with no expiry (-1) sort last.
                return cacheItems.OrderByDescending(x => x.TimeToLiveSeconds).ToList();
            }
            catch
            {
                // Any failure, such as a lost connection, reaches the caller, so it is not taken
                // for an empty cache.
                throw;
            }
        }

        /// <summary>
        /// Clears a specific cache key.
        /// </summary>
        public bool ClearCacheItem(string key)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    return false;
                }

                var database = _redis.GetDatabase();
                // Returns false when the key did not exist, as well as on error.
                return database.KeyDelete(key);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clears all cache items.
        /// </summary>
        public bool ClearAllCache()
        {
            try
            {
                var endpoints = _redis.GetEndPoints();
                foreach (var endpoint in endpoints)
                {
                    var server = _redis.GetServer(endpoint);
                    // This flushes every database on every endpoint, not only this application's
                    // keys.
                    server.FlushAllDatabases();
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets memory usage for a key (approximate).
        /// </summary>
        private long GetKeyMemoryUsage(IServer server, RedisKey key)
        {
            try
            {
                var database = _redis.GetDatabase();
                // The raw MEMORY USAGE command is sent; a non-integer reply, such as nil for a
                // missing key, or any failure gives 0.
                var result = database.Execute("MEMORY", "USAGE", key.ToString());
                
                // Check if result is an integer reply
                if (result != null && result.Resp3Type == ResultType.Integer)
                {
                    return (long)result;
                }
                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Determines cache item status based on TTL.
        /// </summary>
        private string DetermineStatus(TimeSpan? ttl)
        {
            // Redis reports a negative or null time to live for keys without expiry.
            if (ttl == null || ttl.Value.TotalSeconds < 0)
            {
                return "No Expiry";
            }

            // Bands are under 60 s, then under 300 s, then anything longer.
            if (ttl.Value.TotalSeconds < 60)
            {
                return "Expiring Soon";
            }

            if (ttl.Value.TotalSeconds < 300)
            {
                return "Expires in <5 min";
            }

            return "Active";
        }
    }

    /// <summary>
    /// Cache item information model.
    /// </summary>
    public class CacheItemInfo
    {
        public string Key { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public double TimeToLiveSeconds { get; set; }
        public long MemoryBytes { get; set; }
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Formatted time to live for display.
        /// </summary>
        public string TimeToLiveDisplay
        {
            get
            {
                if (TimeToLiveSeconds < 0)
                {
                    return "No expiry";
                }

                if (TimeToLiveSeconds < 60)
                {
                    return $"{(int)TimeToLiveSeconds}s";
                }

                if (TimeToLiveSeconds < 3600)
                {
                    // Under one hour shows minutes and seconds. For example, 125 s gives "2m 5s".
                    return $"{(int)(TimeToLiveSeconds / 60)}m {(int)(TimeToLiveSeconds % 60)}s";
                }

                // One hour or more drops the seconds. For example, 3725 s gives "1h 2m".
                var hours = (int)(TimeToLiveSeconds / 3600);
                var minutes = (int)((TimeToLiveSeconds % 3600) / 60);
                return $"{hours}h {minutes}m";
            }
        }

        /// <summary>
        /// Formatted memory usage for display.
        /// </summary>
        public string MemoryDisplay
        {
            get
            {
                if (MemoryBytes < 1024)
                {
                    return $"{MemoryBytes}B";
                }

                // 1048576 is 1024 squared, so values under 1 MB show as KB. For example, 1536
                // bytes gives "1.50KB".
                if (MemoryBytes < 1048576)
                {
                    return $"{(MemoryBytes / 1024.0):F2}KB";
                }

                return $"{(MemoryBytes / 1048576.0):F2}MB";
            }
        }
    }
}
