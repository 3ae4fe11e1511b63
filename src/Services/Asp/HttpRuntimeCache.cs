/*
 * Adapts the app's own cache dependency, priority and removal-reason types to the ASP.NET cache.
 * The cache is obtained from the delegate on every call instead of being captured once.
 */
using CacheDependency = SelteRo.Common2.Services.Caching.Item.CacheDependency;
using System;
using System.Web;
using System.Web.Caching;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpRuntimeCache : IRuntimeCache
    {
        private readonly Func<System.Web.Caching.Cache> httpCache;

        public HttpRuntimeCache(Func<Cache> httpCache)
        {
            this.httpCache = httpCache;
        }

        public void Add(string key, object value, CacheDependency dependencies, DateTime absoluteExpiration, TimeSpan slidingExpiration, CacheItemPriority priority, Action<string, object, CacheItemRemovedReason> onRemoveCallback)
        {
            // Priority and removal reason are cast by numeric value, so the two enum types must
            // keep matching values. A null callback is passed on as null. Cache.Add keeps an entry
            // that already exists under the key.
            httpCache().Add(key, value, new System.Web.Caching.CacheDependency(dependencies.FileNames, dependencies.CacheKeys, dependencies.StartTime), absoluteExpiration, slidingExpiration, 
                (System.Web.Caching.CacheItemPriority) priority, onRemoveCallback == null ? (CacheItemRemovedCallback) null : (itemKey, val, reason) => { onRemoveCallback(itemKey, val, (CacheItemRemovedReason) reason); });
        }

        public object Get(string key)
        {
            return httpCache().Get(key);
        }

        public void Remove(string key)
        {
            httpCache().Remove(key);
        }
    }
}
