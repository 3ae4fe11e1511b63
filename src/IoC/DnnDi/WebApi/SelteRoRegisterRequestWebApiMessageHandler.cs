/*
 * Stores each incoming Web API request in the accessor resolved from that request's dependency
 * scope, then passes the request on down the handler chain. Services resolved in the same scope
 * can then read the request.
 */
using SelteRo.DryIoc;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SelteRo.Common2.IoC.DnnDi.WebApi
{
    public sealed class SelteRoRegisterRequestWebApiMessageHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            RegisterInDependencyScope(request);
            return base.SendAsync(request, cancellationToken);
        }
        /// <summary>
        /// The as cast yields null when the registered IWebApiRequestAccessor is not a
        /// WebApiRequestAccessor, and that null goes to the second ThrowIfNull rather than reaching
        /// SetRequest.
        /// </summary>
        public void RegisterInDependencyScope(HttpRequestMessage request) =>
            (request.ThrowIfNull()
                .GetDependencyScope()
                .GetService(typeof(IWebApiRequestAccessor)) as WebApiRequestAccessor)
                .ThrowIfNull()
                .SetRequest(request);
    }
}
