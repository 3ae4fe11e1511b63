using DotNetNuke.Entities.Users;
using System;

namespace SelteRo.Common2.Services.Caching
{
    /// <summary>
    /// Handles caching values for extended periods of time, please note that cache clearing will affect cache.
    /// </summary>
    public interface IPersistentCacheService
    {
        /// <summary>
        /// Get an object either from the cache or by the helper function <paramref name="getValue"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey">The key where we'll look for the object (and also store it)</param>
        /// <param name="expirationDate">When it should expire. If null will use the expiration date saved in DNN database</param>
        /// <param name="getValue">If the object does not exists, a function to fetch it from the database</param>
        /// <returns></returns>
        T GetOrCreate<T>(string cacheKey, DateTimeOffset? expirationDate, Func<T> getValue);

        /// <summary>
        /// Add an object into persist cache
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <param name="item"></param>
        /// <param name="expirationDate"></param>
        void AddPersistCacheItem(string cacheKey, object item, DateTimeOffset? expirationDate);

        /// <summary>
        /// Fetch an object from the persist cache
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        bool TryGetPersistedItem<T>(string cacheKey, out T item);

        /// <summary>
        /// Delete an item from the persist cache
        /// </summary>
        /// <param name="cacheKey"></param>
        void DeletePersistedItem(string cacheKey);
    }
}
