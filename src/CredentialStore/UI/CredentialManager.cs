/*
 * Admin page that picks the app named by the "product" query value, first through
 * AppBase.GetByProductCode and then through the service resolver keyed by that code, and then
 * initializes the admin view with that app's info. The page markup can call ResolveCommonInclude
 * to build cache-busting URLs for static files under the Common module folder.
 */
namespace SelteRo.Common2.CredentialStore.UI
{
    using SelteRo.Common.App;
    using SelteRo.Common2.EntryPoint;
    using SelteRo.Common2.Services.Asp;
    using SelteRo.Common2.IoC;
    using DotNetNuke.Abstractions.Application;
    using System;
    using System.IO;
    using System.Web;

    public class CredentialManager : InjectableAdminPage
    {
        /// <summary>
        /// Joins the application's physical map path with the module folder, so this gives a file
        /// system path, not a URL.
        /// </summary>
        protected string CommonPath => Path.Combine(this.applicationStatusInfo.ApplicationMapPath, "DesktopModules/SelteRo/Common");

        [IoCService]
        protected IApplicationStatusInfo applicationStatusInfo { get; set; }

        [IoCService]
        protected IHttpContextService httpContextService { get; set; }

        [IoCService]
        private IServiceResolver serviceResolver { get; set; }

        [IoCService]
        private IHttpRuntimeService httpRuntimeService { get; set; }

        protected IApp App;

        protected void Page_Load(object sender, EventArgs e)
        {
            // A request without a "product" parameter yields null here, and that null is passed on
            // unchanged to both lookups.
            var productCode = this.httpContextService.Request.QueryString["product"];
            this.App = AppBase.GetByProductCode(productCode);
            if (this.App == null)
                this.App = this.serviceResolver.Resolve<IApp, string>(productCode, false);

            if (this.App == null)
                throw new Exception("This version does not support connectors. Please upgrade to newer version.");

            // App is set before this call, and ResolveCommonInclude reads App.AppInfo, so that
            // method works only after Page_Load has found an app.
            this.InitAdmin(typeof(CredentialManager), this.App.AppInfo, null);
        }

        protected string ResolveCommonInclude(string relativePath)
        {
            var relRootPath = this.httpRuntimeService.AppDomainAppVirtualPath;
            // Example: virtual path "/" and relativePath "/js/a.js" give
            // "/DesktopModules/SelteRo/Common/static/js/a.js?v=" plus CommonVersion. The trims
            // prevent a double slash, and the version makes the URL change whenever CommonVersion
            // changes.
            return relRootPath.TrimEnd('/') + @"/DesktopModules/SelteRo/Common/static/" + relativePath.TrimStart('/') + "?v=" + this.App.AppInfo.CommonVersion;
        }
    }
}
