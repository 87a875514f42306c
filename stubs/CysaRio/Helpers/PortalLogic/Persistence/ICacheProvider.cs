// Stand-in for the maker's CysaRio.Helpers library: the cache that persistence classes write through.
namespace CysaRio.Helpers.PortalLogic.Persistence
{
    public interface ICacheProvider
    {
        /// <summary>
        /// Stores the value under the key for duration minutes; 0 or less keeps it without expiry.
        /// </summary>
        void ToCache<T>(string key, T value, int duration);

        /// <summary>
        /// The cached value, or default(T) on a miss.
        /// </summary>
        T FromCache<T>(string key);

        void ClearItem(string key);

        void ClearAll();
    }

    /// <summary>
    /// A cache that keeps nothing.
    /// </summary>
    public class NullCacheProvider : ICacheProvider
    {
        public void ToCache<T>(string key, T value, int duration)
        {
        }

        public T FromCache<T>(string key)
        {
            return default;
        }

        public void ClearItem(string key)
        {
        }

        public void ClearAll()
        {
        }
    }
}
