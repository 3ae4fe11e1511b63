/*
 * Builds an HttpModuleHelper for a given HttpContext, wrapping it in a new HttpContextService and
 * passing on the globals service supplied at construction.
 */
using System.Web;
using SelteRo.Common2.Services.Dnn;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpModuleHelperFactory : IHttpModuleHelperFactory
    {
        private readonly IGlobalsService globalsService;

        public HttpModuleHelperFactory(IGlobalsService globalsService)
        {
            this.globalsService = globalsService;
        }

        public IHttpModuleHelper Create(HttpContext httpContext)
        {
            return new HttpModuleHelper(globalsService, new HttpContextService(httpContext));
        }
    }
}
