// Stand-in for the maker's DNN cache helper (SelteRo.Common.Dnn.DnnCache): items in the site cache with their dependencies.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Web;
using System.Web.Caching;

namespace SelteRo.Common.Dnn
{
    /// <summary>
    /// Keeps items in the site cache (System.Web's HttpRuntime.Cache). An item's DNNCacheDependency
    /// (files, folders, other cache keys, start time) becomes a System.Web CacheDependency, so the
    /// item is dropped when one of them changes. Null items are not cached.
    /// </summary>
    public static class DnnCache
    {
        private static readonly ConcurrentDictionary<string, object> Locks = new ConcurrentDictionary<string, object>();

        private static Cache Cache => HttpRuntime.Cache;

        public static T GetOrCreate<T>(string cacheKey, Func<CacheItem<T>> getValue, bool forceRefresh)
        {
            if (!forceRefresh && Cache.Get(cacheKey) is T cached)
                return cached;

            lock (Locks.GetOrAdd(cacheKey, _ => new object()))
            {
                if (!forceRefresh && Cache.Get(cacheKey) is T created)
                    return created;

                var item = getValue();
                Store(cacheKey, item);
                return item == null ? default(T) : item.Item;
            }
        }

        /// <summary>getValue gets the current item (default when none) and gives the new one.</summary>
        public static T CreateOrUpdateItem<T>(string cacheKey, Func<T, CacheItem<T>> getValue, bool disposeOld)
        {
            lock (Locks.GetOrAdd(cacheKey, _ => new object()))
            {
                var current = Cache.Get(cacheKey) is T value ? value : default(T);
                var item = getValue(current);
                if (disposeOld && current is IDisposable disposable && (item == null || !ReferenceEquals(current, item.Item)))
                {
                    Cache.Remove(cacheKey);
                    disposable.Dispose();
                }

                Store(cacheKey, item);
                return item == null ? default(T) : item.Item;
            }
        }

        public static void ClearItem(string cacheKey, bool dispose)
        {
            var removed = Cache.Remove(cacheKey);
            if (dispose)
                (removed as IDisposable)?.Dispose();
        }

        public static void Clear(string prefix)
        {
            foreach (var key in Keys().Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                Cache.Remove(key);
        }

        public static void ClearCache()
        {
            foreach (var key in Keys())
                Cache.Remove(key);
        }

        private static string[] Keys()
        {
            return Cache.Cast<DictionaryEntry>().Select(e => e.Key as string).Where(k => k != null).ToArray();
        }

        private static void Store<T>(string cacheKey, CacheItem<T> item)
        {
            if (item == null || item.Item == null)
            {
                Cache.Remove(cacheKey);
                return;
            }

            var deps = item.Deps;
            var dependency = deps == null ? null : new CacheDependency(deps.FileNames, deps.CacheKeys, deps.StartTime);
            Cache.Insert(cacheKey, item.Item, dependency);
        }
    }
}
