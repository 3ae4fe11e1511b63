/*
 * Cache operations by key and by key prefix. Reads take a factory that builds a cache item when
 * needed, and the update form passes the existing value to that factory.
 */
using System;
using SelteRo.Common2.Services.Caching.Item;

namespace SelteRo.Common2.Services.Caching
{
    public interface ICacheService
    {
        void Clear(string prefix);
        void ClearCache();

        void ClearItem(string cacheKey, bool dispose = true);

        T CreateOrUpdateItem<T>(string cacheKey, Func<T, CacheItem<T>> getValue);
        T GetOrCreate<T>(string cacheKey, Func<CacheItem<T>> getValue);

        string DnnMasterCacheKey { get; }
    }
}
