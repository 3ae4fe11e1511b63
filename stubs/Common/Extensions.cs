// Stand-in for the maker's SelteRo.Common.Extensions: the extension methods src calls.
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace SelteRo.Common.Extensions
{
    public static class CollectionExtensions
    {
        public static string ToQueryString(this NameValueCollection values)
        {
            return string.Join("&", values.AllKeys.SelectMany(key => values.GetValues(key).Select(value =>
                HttpUtility.UrlEncode(key) + "=" + HttpUtility.UrlEncode(value))));
        }
    }
}
