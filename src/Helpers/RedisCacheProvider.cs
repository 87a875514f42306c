/*
 * Implements a two-level cache. Values go into the process memory cache for one minute and, as
 * JSON, into Redis for a duration in minutes chosen by the caller. Reads check memory first, then
 * Redis, and copy a Redis hit back into memory. Every operation swallows exceptions, so a failed
 * Redis call looks like a miss or like a write that did nothing.
 */
using Microsoft.Extensions.Caching.Memory;
using CysaRio.Helpers.PortalLogic.Persistence;
using StackExchange.Redis;
using System;
using System.Text.Json;

namespace CysaRio.AgencyPortal.Logic.Helpers
{
    public class RedisCacheProvider : ICacheProvider
    {
        /// <summary>
        /// Memory copies expire after this fixed time whatever the Redis duration is. A value
        /// changed in Redis can therefore stay stale in this process for up to a minute.
        /// </summary>
        private static readonly TimeSpan MemoryCacheDuration = TimeSpan.FromMinutes(1);

        private readonly IConnectionMultiplexer _redis;
        private readonly IMemoryCache _memoryCache;
        private readonly JsonSerializerOptions _jsonOptions;

        public RedisCacheProvider(IConnectionMultiplexer redis, IMemoryCache memoryCache)
        {
            _redis = redis ?? throw new ArgumentNullException(nameof(redis));
            _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
            // Case-insensitive names let JSON deserialize when the property casing differs from
            // the serialized form.
            _jsonOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true,
                WriteIndented = false
            };
        }

        public void ToCache<T>(string key, T value, int duration)
        {
            try
            {
                // Null values are never stored, so a default result from FromCache can be read as
                // a miss.
                if (string.IsNullOrWhiteSpace(key) || value == null)
                    return;

                // Store in L1 (in-memory, 1 min)
                _memoryCache.Set(key, value, MemoryCacheDuration);

                // Store in L2 (Redis)
                var json = JsonSerializer.Serialize(value, _jsonOptions);
                var db = _redis.GetDatabase();
                // A zero or negative duration stores the Redis key with no expiry; a duration of
                // 30 keeps it thirty minutes.
                var expiration = duration <= 0 ? null : (TimeSpan?)TimeSpan.FromMinutes(duration);
                db.StringSet(key, json, expiration);
            }
            catch
            {
                // Swallow any Redis errors
            }
        }

        public T FromCache<T>(string key)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(key))
                    return default;

                // Check L1 first
                if (_memoryCache.TryGetValue<T>(key, out var cached))
                    return cached;

                // Fallback to Redis
                var db = _redis.GetDatabase();
                var json = db.StringGet(key);
                if (!json.HasValue)
                    return default;

                // A JSON null deserializes to null and is not copied into memory.
                var obj = JsonSerializer.Deserialize<T>(json.ToString(), _jsonOptions);
                if (obj != null)
                    _memoryCache.Set(key, obj, MemoryCacheDuration);

                return obj;
            }
            catch
            {
                // Both connection and deserialization failures come back as default, the same as a
                // miss.
                return default;
            }
        }

        public void ClearItem(string key)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(key))
                    return;

                // Only this process's memory copy is removed here; memory caches in other
                // processes keep theirs until their minute runs out.
                _memoryCache.Remove(key);

                var db = _redis.GetDatabase();
                db.KeyDelete(key);
            }
            catch
            {
                // ignore
            }
        }

        /// <summary>
        /// Compaction runs only when the cache is a concrete MemoryCache. FlushAllDatabases empties
        /// every database on every endpoint, not only the keys written here.
        /// </summary>
        public void ClearAll()
        {
            try
            {
                (_memoryCache as MemoryCache)?.Compact(1.0);

                foreach (var endpoint in _redis.GetEndPoints())
                {
                    var server = _redis.GetServer(endpoint);
                    server.FlushAllDatabases();
                }
            }
            catch
            {
                // ignore
            }
        }
    }
}
