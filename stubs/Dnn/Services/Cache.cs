// Stand-in for DNN's DotNetNuke.Services.Cache: the cache dependency over files and other cache keys.
using System;

namespace DotNetNuke.Services.Cache
{
    public class DNNCacheDependency
    {
        public DNNCacheDependency(string[] fileNames, string[] cacheKeys)
        {
            FileNames = fileNames;
            CacheKeys = cacheKeys;
            StartTime = DateTime.Now;
        }

        public string[] FileNames { get; }
        public string[] CacheKeys { get; }
        public DateTime StartTime { get; }
    }
}
