using System;
using SelteRo.Common2.Services.Caching.Item;

namespace SelteRo.Common2.Services.Asp
{
    public enum CacheItemPriority
    {
        /// <summary>
        /// Values follow the ASP.NET CacheItemPriority numbering. Default is an alias for Normal.
        /// </summary>
        Low = 1,
        BelowNormal = 2,
        Normal = 3,
        AboveNormal = 4,
        High = 5,
        NotRemovable = 6,
        Default = Normal,
    }

    public enum CacheItemRemovedReason
    {
        // Item was removed by a Remove method call.
        Removed = 1,

        //Item expired in the Cache.
        Expired = 2,

        //Item was removed to free memory using the Low, BelowNormal, or Normal priority value.
        Underused = 3,

        // Value of the dependency changed.
        DependencyChanged = 4
    }

    /// <summary>
    /// Abstraction over the runtime cache. The callback receives the key, the value and the reason
    /// for removal.
    /// </summary>
    public interface IRuntimeCache
    {
        void Remove(string key);
        object Get(string key);
        
        void Add(string key, object value, CacheDependency dependencies, DateTime absoluteExpiration,
            TimeSpan slidingExpiration, CacheItemPriority priority, Action<string, object, CacheItemRemovedReason> onRemoveCallback);
    }
}
