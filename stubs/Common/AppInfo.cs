// Stand-in for the maker's app description (SelteRo.Common.AppInfo, IAppInfo): where an app and the common files live.
using System;

namespace SelteRo.Common
{
    public interface IAppInfo
    {
        string BasePath { get; }
        string CommonPath { get; }
        string MasterCacheKey { get; }
    }

    public class AppInfo : IAppInfo
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Version { get; set; }
        public string Build { get; set; }
        public DateTime? BuildDate { get; set; }
        public string ApiVersion { get; set; }
        public bool IsDebug { get; set; }

        /// <summary>The app's folder on disk and its URL.</summary>
        public string BasePath { get; set; }
        public string BaseUrl { get; set; }

        /// <summary>The folder and URL of the files shared by all apps, and their version.</summary>
        public string CommonPath { get; set; }
        public string CommonUrl { get; set; }
        public string CommonVersion { get; set; }

        public string BuyUrl { get; set; }
        public string UpgradeUrl { get; set; }

        private string masterCacheKey;

        /// <summary>
        /// The cache entry every cached item of the app depends on. Reading the key also makes sure
        /// the entry exists, since a dependency on an absent entry drops the item at once.
        /// </summary>
        public string MasterCacheKey
        {
            get
            {
                if (masterCacheKey != null)
                {
                    Dnn.DnnCache.GetOrCreate<object>(masterCacheKey, () => new Dnn.CacheItem<object> { Item = new object() }, false);
                }

                return masterCacheKey;
            }
            set { masterCacheKey = value; }
        }
    }
}

namespace SelteRo.Common.App
{
    public interface IApp
    {
        AppInfo AppInfo { get; }
    }
}
