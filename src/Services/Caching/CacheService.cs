/*
 * Forwards each caching call to the static DnnCache, so every instance shares one cache.
 */
using DnnCache = SelteRo.Common.Dnn.DnnCache;
using SelteRo.Common2.Services.Caching.Item;
using System;

namespace SelteRo.Common2.Services.Caching
{
    public class CacheService : ICacheService
    {
        public void Clear(string prefix)
        {
            DnnCache.Clear(prefix);
        }

        public void ClearCache()
        {
            DnnCache.ClearCache();
        }

        public void ClearItem(string cacheKey, bool dispose = true)
        {
            DnnCache.ClearItem(cacheKey, dispose);
        }

        public T CreateOrUpdateItem<T>(string cacheKey, Func<T, CacheItem<T>> getValue)
        {
            return DnnCache.CreateOrUpdateItem<T>(cacheKey, getValue, false);
        }

        public T GetOrCreate<T>(string cacheKey, Func<CacheItem<T>> getValue)
        {
            return DnnCache.GetOrCreate<T>(cacheKey, getValue, false);
        }

        public string DnnMasterCacheKey
        {
            get
            {
                // GetOrCreate makes sure an entry exists under this key before the key is handed
                // out. Items that list it as a cache-key dependency then have something to depend
                // on, and they are dropped when it is cleared.
                DnnCache.GetOrCreate<object>("DNN_SelteRo", () => new CacheItem<object> { Item = new object() }, false);

                return "DNN_SelteRo";
            }
        }
    }
}
