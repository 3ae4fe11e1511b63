namespace SelteRo.Common2.Api
{
    using System.Net.Http;
    using System.Web.Http;
    using DotNetNuke.Web.Api;

    public class RouteMapper : IServiceRouteMapper
    {
        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            // The route is registered under the folder name "SelteRo/Common2", and controllers
            // are searched only in the listed namespace.
            mapRouteManager.MapHttpRoute("SelteRo/Common2", "default", "{controller}/{action}", new string[] { "SelteRo.Common2.Api.Controllers" });
        }
    }
}
