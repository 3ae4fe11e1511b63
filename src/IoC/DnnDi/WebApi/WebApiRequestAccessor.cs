using System;
using System.Net.Http;

namespace SelteRo.Common2.IoC.DnnDi.WebApi
{

    /// <summary>
    /// This is the accessor for the web api request stuff.
    /// It's sole purpose at the moment is to provide access to the Request within context in an
    /// IoC container dynamically provided implementation.
    /// </summary>
    internal class WebApiRequestAccessor : IWebApiRequestAccessor
    {
        private HttpRequestMessage request;
        public HttpRequestMessage GetRequest()
        {
            // Throws when no request has been set. Callers can check HasRequest first.
            return request ?? throw new ArgumentNullException(nameof(request));
        }

        public bool HasRequest()
        {
            return request != null;
        }

        /// <summary>
        /// Set once per request by the Web API message handler.
        /// </summary>
        internal void SetRequest(HttpRequestMessage request)
        {
            this.request = request;
        }
    }
}
