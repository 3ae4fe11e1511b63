/*
 * Carries the optional timeout and client handler that HttpServiceFactory passes to HttpService.
 */
using System;
using System.Net.Http;
using System.Web;

namespace SelteRo.Common2.Services.Threading
{
    public class HttpServiceOptions
    {
        public TimeSpan? Timeout { get; set; }
        public HttpClientHandler Handler { get; set; }
    }
}
