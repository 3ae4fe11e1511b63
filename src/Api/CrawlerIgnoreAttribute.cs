using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.UI.Skins;
using DotNetNuke.Web.Api;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace SelteRo.Common2.Api
{
    using SelteRo.Common2.Constants;
    using System.Web.Http.Dependencies;
    using System.Web.Http.Filters;

    /// <summary>
    /// Add this attribute to signal search engine bots to not index the contents of the page.
    /// </summary>
    public class CrawlerIgnoreAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            // Response is null when the action threw, so the header is added only to a produced
            // response. "none" means both noindex and nofollow.
            if (actionExecutedContext.Response != null)
                actionExecutedContext.Response.Headers.Add("X-Robots-Tag", "none");

            base.OnActionExecuted(actionExecutedContext);
        }
    }
}
