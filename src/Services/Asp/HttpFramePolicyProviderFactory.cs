/*
 * Creates an HttpFramePolicyProvider bound to a given HttpContext, wrapping it in a new
 * HttpContextService and reusing the logger factory and portal alias service given at
 * construction.
 */
using System.Web;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpFramePolicyProviderFactory : IHttpFramePolicyProviderFactory
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly IPortalAliasServiceWrapper portalAliasService;

        public HttpFramePolicyProviderFactory(ILoggerFactory loggerFactory, IPortalAliasServiceWrapper portalAliasService)
        {
            this.loggerFactory = loggerFactory;
            this.portalAliasService = portalAliasService;
        }

        public IHttpFramePolicyProvider Create(HttpContext httpContext)
        {
            // Each call gives a fresh provider, and the embed marker lives in that context's
            // Items.
            return new HttpFramePolicyProvider(new HttpContextService(httpContext), loggerFactory, portalAliasService);
        }
    }
}
