// Stand-in for the maker's SelteRo.Common.Dnn cache item: a value with its cache dependency.
using DotNetNuke.Services.Cache;

namespace SelteRo.Common.Dnn
{
    public class CacheItem<T>
    {
        public T Item { get; set; }
        public DNNCacheDependency Deps { get; set; }
    }
}
