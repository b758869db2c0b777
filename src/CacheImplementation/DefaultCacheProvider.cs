/*
 * Wraps the process-wide MemoryCache.Default behind a two-method interface, so every provider
 * instance reads and writes the same store.
 */
using System;
using System.Runtime.Caching;

namespace CacheImplementation
{
    public interface ICacheProvider
    {
        object Get(string key);
        void Set(string key, object data, int cacheTime);
    }

    /// <summary>One cache shared by every request of the site.</summary>
    public class DefaultCacheProvider : ICacheProvider
    {
        private ObjectCache Cache { get { return MemoryCache.Default; } }

        public object Get(string key)
        {
            return Cache[key];
        }

        /// <param name="cacheTime">minutes</param>
        public void Set(string key, object data, int cacheTime)
        {
            // The expiry is absolute, not sliding, so an item that is read often still expires
            // cacheTime minutes after Set, and a second Set on the same key replaces the entry and
            // restarts that time.
            Cache.Set(key, data, new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddMinutes(cacheTime) });
        }
    }
}
