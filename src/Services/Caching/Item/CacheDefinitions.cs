/*
 * Wraps the DNN cache item and dependency so that dependencies are seen as this library's
 * CacheDependency type.
 */
using SelteRo.Common.Dnn;

namespace SelteRo.Common2.Services.Caching.Item
{
    public class CacheItem<T> : SelteRo.Common.Dnn.CacheItem<T>
    {
        private CacheDependency _deps;

        public new CacheDependency Deps

        {
            // The wrapper is built once from the base dependency and then reused; the setter
            // clears it so the next read wraps the new value.
            get => base.Deps == null ? null : _deps ?? (_deps = new CacheDependency(base.Deps));
            set
            {
                _deps = null;
                base.Deps = value;
            }
        }
    }

    public class CacheDependency : DotNetNuke.Services.Cache.DNNCacheDependency
    {
        /// <summary>
        /// Only file names and cache keys are carried over from the source dependency.
        /// </summary>
        public CacheDependency(DotNetNuke.Services.Cache.DNNCacheDependency deps) : this(
            deps.FileNames, deps.CacheKeys)
        {

        }

        public CacheDependency(string[] filenames, string[] cachekeys) : base(filenames, cachekeys)
        {
        }
    }
}
