// Stand-in for DNN's DotNetNuke.Web.Api.HttpRequestMessageExtensions: the ASP.NET context a Web API request runs in.
using System.Net.Http;
using System.Web;

namespace DotNetNuke.Web.Api
{
    public static class HttpRequestMessageExtensions
    {
        /// <summary>The context Web API's web host keeps in the request's properties, or null outside a web request.</summary>
        public static HttpContextBase GetHttpContext(this HttpRequestMessage request)
        {
            return request.Properties.TryGetValue("MS_HttpContext", out var context) ? context as HttpContextBase : null;
        }
    }
}
