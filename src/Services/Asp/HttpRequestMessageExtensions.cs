/*
 * Adds a Cookie header to an outgoing HttpRequestMessage, either from a raw header string or from
 * cookies first gathered in a CookieContainer and then filtered for the given domain.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
    public static class HttpRequestMessageExtensions
    {
        public static void AddCookies(this HttpRequestMessage request, string cookieHeader)
        {
            request.Headers.Add("Cookie", cookieHeader);
        }

        public static void AddCookies(this HttpRequestMessage request, HttpCookieCollection cookieCollection, string domain)            
        {
            var cookieContainer = new CookieContainer();
            var cookies = cookieCollection.AllKeys.Select(key => cookieCollection.Get(key)).Select(cookie => cookie.Convert2NetCookie(domain));

            foreach (var cookie in cookies)
            {
                cookieContainer.Add(cookie);
            }
            request.AddCookies(cookieContainer.GetCookieHeader(new System.UriBuilder(System.Uri.UriSchemeHttps, domain).Uri));
        }

        public static void AddCookies(this HttpRequestMessage request, CookieContainer cookieContainerToAdd, string domain)
        {
            request.AddCookies(cookieContainerToAdd.GetCookieHeader(new System.UriBuilder(System.Uri.UriSchemeHttps, domain).Uri));
        }

    }
}
