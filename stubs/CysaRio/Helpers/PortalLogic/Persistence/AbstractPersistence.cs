// Stand-in for the maker's CysaRio.Helpers library: the base of every persistence class, caching by region.
using System.Collections.Concurrent;

namespace CysaRio.Helpers.PortalLogic.Persistence
{
    /// <summary>
    /// Caches through an ICacheProvider under keys prefixed with the class's region, and remembers
    /// the keys written per region so that RemoveAll clears that region alone.
    /// </summary>
    public abstract class AbstractPersistence
    {
        private const int DefaultDuration = 60;
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<string, byte>> regionKeys = new();

        protected ICacheProvider _cache;

        protected AbstractPersistence(ICacheProvider cache)
        {
            _cache = cache;
        }

        protected abstract string CacheRegion { get; }

        /// <summary>
        /// The key inside this region; wrapping a wrapped key changes nothing.
        /// </summary>
        protected string WrapKey(string key)
        {
            string prefix = CacheRegion + ":";
            return key.StartsWith(prefix, StringComparison.Ordinal) ? key : prefix + key;
        }

        protected T FromCache<T>(string key)
        {
            return _cache.FromCache<T>(WrapKey(key));
        }

        protected void ToCache<T>(string key, T value)
        {
            ToCache(key, value, DefaultDuration);
        }

        protected void ToCache<T>(string key, T value, int duration)
        {
            string wrapped = WrapKey(key);
            regionKeys.GetOrAdd(CacheRegion, _ => new ConcurrentDictionary<string, byte>())[wrapped] = 0;
            _cache.ToCache(wrapped, value, duration);
        }

        protected void RemoveItem(string key)
        {
            _cache.ClearItem(WrapKey(key));
        }

        /// <summary>
        /// Clears every key this region has written, and nothing else.
        /// </summary>
        protected void RemoveAll()
        {
            if (!regionKeys.TryGetValue(CacheRegion, out var keys)) return;
            foreach (var key in keys.Keys)
            {
                keys.TryRemove(key, out _);
                _cache.ClearItem(key);
            }
        }
    }
}
