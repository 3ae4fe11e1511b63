/*
 * Base class for DNN module views. When constructed it opens a dependency scope in the request's
 * Context.Items and resolves its IoCService properties inside that scope; Dispose closes the
 * scope. InitView stores AppInfo and the portal alias, then emits the g_dnnsfState head script
 * from GetAppStateJson, which an optional callback can extend. PortalId and TabId are hidden with
 * fallbacks so the control also works where no module configuration is attached. ManageUrl builds
 * links to admin pages that carry alias, module, tab and language.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using SelteRo.Common;
using SelteRo.Common.App;
using SelteRo.Common.Extensions;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.PlantAnApp;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.ComponentModel;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Services.Localization;

namespace SelteRo.Common2.EntryPoint
{
    /// <summary>
    /// Views injectable using Common2 DI
    /// </summary>
    public class InjectableDnnView : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        /// <summary>
        /// Owns the dependency scope for the lifetime of this control: it is begun in the
        /// constructor and ended in Dispose.
        /// </summary>
        private readonly IoC.Web.SelteRoHttpContextScopeContextRequestHandler scopeHandler;

        [IoCService]
        protected IPlantAnAppIntegration PlantAnAppIntegration { get; set; }

        [IoCService]
        protected IModulePermissionService ModulePermissionService { get; set; }

        [IoCService]
        protected IPortalService PortalService { get; set; }

        protected virtual bool IsDebug { get; set; }

        protected string StrAlias { get; set; }

        protected AppInfo AppInfo { get; set; }

        protected string CommonUrl => AppInfo.CommonUrl;

        protected string CommonPath => AppInfo.CommonPath;

        /// <summary>
        /// When no module configuration is attached, the portal id comes from the portal service
        /// for the current HTTP context.
        /// </summary>
        protected new int PortalId {
            get
            {
                if (ModuleConfiguration == null)
                    return PortalService.GetCurrentPortal(System.Web.HttpContext.Current).PortalId;
                else
                    return base.PortalId;
            }
        }
        /// <summary>
        /// A base TabId that is not positive, such as 0 or -1, falls back to the active tab in the
        /// current portal settings.
        /// </summary>
        protected new int TabId => (base.TabId > 0 ? base.TabId : DotNetNuke.Common.Globals.GetPortalSettings().ActiveTab.TabID);

        public InjectableDnnView()
        {
            scopeHandler = new SelteRo.Common2.IoC.Web.SelteRoHttpContextScopeContextRequestHandler();
            // The scope has to exist before ResolveAllServices, so that scoped services bind to
            // this request's Context.Items.
            scopeHandler.BeginScope(() => Context.Items);

            GlobalContainer.HttpContextProvider.ResolveAllServices(this);
        }

        public override void Dispose()
        {
            // Ends the scope before base disposal; both begin and end use the same Context.Items
            // accessor.
            scopeHandler.EndScope(() => Context.Items);
            base.Dispose();
        }

        protected bool IsAddNewModuleRequest()
        {
            // Compares the page type with the Edit Bar proxy page type. When that assembly is not
            // loaded, Type.GetType returns null and the result is false.
            return Page.GetType() == Type.GetType("Dnn.EditBar.UI.Controllers.ContentEditorManager+ProxyPage, Dnn.EditBar.UI");
        }

        [Obsolete("Use overload without <Type controller> parameter. Marked in 1.18. Not in use in 1.21.")]
        protected void InitView(Type controller, AppInfo appInfo, Action<IDictionary<string, object>> fnJsData = null)
        {
            // Forwards to the newer overload and drops the controller argument.
            InitView(appInfo, fnJsData);
        }

        protected void InitView(AppInfo appInfo, Action<IDictionary<string, object>> fnJsData = null)
        {
            // AppInfo has to be set first, because RegisterJson and GetAppStateJson both read it.
            AppInfo = appInfo;
            StrAlias = PortalService.GetCurrentPortalAliasStr(System.Web.HttpContext.Current);

            RegisterJson("g_dnnsfState", GetAppStateJson(fnJsData));
        }

        protected void RegisterJson(string varName, object obj)
        {
            string json = SelteRo.Common.JsonUtil.SerializeObject(obj, false);
            ClientResManager.RegisterHeadJsScript(Page, AppInfo, $"var {varName} = {json};");
        }

        protected string ManageUrl(string name)
        {
            return ManageUrl(name, null);
        }

        protected string ManageUrl(string name, NameValueCollection queryString)
        {
            // Example: name "Settings.aspx", alias 3, module 12, tab 5 and locale "en-US" give
            // "{TemplateSourceDirectory}/Settings.aspx?_aliasid=3&_mid=12&_tabid=5&language=en-US".
            // TabId and PortalId use the fallbacks above, and any extra keys and values are
            // URL-encoded and appended.
            string url =
                $"{TemplateSourceDirectory}/{name}" +
                $"?_aliasid={PortalSettings.GetPortalAlias().PortalAliasId}" +
                $"&_mid={ModuleId}" +
                $"&_tabid={TabId}" +
                $"&language={ComponentBase<ILocaleController,LocaleController>.Instance.GetCurrentLocale(PortalId).Code}";

            if (queryString != null)
                foreach (string key in queryString.Keys)
                    url += "&" + System.Web.HttpUtility.UrlEncode(key) + "=" + System.Web.HttpUtility.UrlEncode(queryString[key]);

            return url;
        }

        #region json vars

        private Dictionary<string, object> GetAppStateJson(Action<IDictionary<string, object>> fnJsData)
        {
            string locale = ComponentBase<ILocaleController,LocaleController>.Instance.GetCurrentLocale(PortalId).Code;

            // isEditor follows the same rule as the admin page's CanAdmin: integration admin or
            // module EDIT permission. rootAlias strips a trailing "/locale", so alias "host/de-de"
            // with locale "de-de" loses 6 characters and becomes "host"; other aliases pass
            // through unchanged.
            Dictionary<string, object> json = new Dictionary<string, object>
            {
                ["commonUrl"] = AppInfo.CommonUrl,
                ["protocol"] = System.Web.HttpContext.Current.Request.Url.Scheme,
                ["locale"] = locale,
                ["alias"] = StrAlias,
                ["aliasid"] = PortalSettings.GetPortalAlias().PortalAliasId,
                ["isEditor"] = PlantAnAppIntegration.CanAdmin(UserInfo) || ModulePermissionService.HasModuleEditAccess(ModuleContext.Configuration, "EDIT"),
                ["tabId"] = TabId,
                ["commonVersion"] = AppInfo.CommonVersion,
                ["virtualDirectory"] = System.Web.HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/'),
                ["rootAlias"] = StrAlias.EndsWith("/" + locale, StringComparison.OrdinalIgnoreCase) ? StrAlias.Substring(0, StrAlias.Length - locale.Length - 1) : StrAlias,
                ["dnnPageQuery"] = DnnPageQuery()
            };

            if (fnJsData != null)
                fnJsData(json);

            return json;
        }

        /// <summary>
        /// Returns the query parameters that appear in the processed request but not in the raw
        /// URL, such as those produced by URL rewriting, with tabid left out. Example: raw
        /// "/page/id/7?x=1" with request query "tabid=5&amp;id=7&amp;x=1" yields "?id=7"; when
        /// nothing is left, the result is "?".
        /// </summary>
        private string DnnPageQuery()
        {
            var ignoreList = new List<string> { "tabid" };
            var pageQuery = System.Web.HttpContext.Current.Request.QueryString;

            // A relative raw URL gets a placeholder host only so that Uri.Query can be read.
            var uri = new Uri(System.Web.HttpContext.Current.Request.RawUrl, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri)
                uri = new Uri("http://example.com" + uri.OriginalString);

            var rawQS = System.Web.HttpUtility.ParseQueryString(uri.Query);

            // The raw-key check is case-sensitive, while tabid is ignored in any letter case.
            var plain = pageQuery.AllKeys
                .Where(key => !rawQS.AllKeys.Contains(key))
                .Where(key => !ignoreList.Contains(key, StringComparer.OrdinalIgnoreCase))
                .Select(key => $"{System.Web.HttpUtility.UrlEncode(key)}={System.Web.HttpUtility.UrlEncode(pageQuery[key])}");

            return "?" + string.Join("&", plain);
        }

        #endregion

        #region util methods

        protected string ResolveInclude(string relativePath)
        {
            // Example: "/js/view.js" becomes "{BaseUrl}/static/js/view.js?v={Build}".
            return $"{AppInfo.BaseUrl}/static/{relativePath.TrimStart('/')}?v={AppInfo.Build}";
        }

        protected string ResolveCommonInclude(string relativePath)
        {
            // Same path as the admin page's common include: the shared module's static folder
            // under the trimmed virtual root.
            return $"{System.Web.HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/')}" +
                   $"/DesktopModules/SelteRo/Common/static/{relativePath.TrimStart('/')}?v={AppInfo.Build}";
        }

        #endregion
    }
}
