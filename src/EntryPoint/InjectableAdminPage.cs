/*
 * Base class for standalone admin pages hosted in DNN. Its constructor fills the IoCService
 * properties from the HTTP-context container and creates a services framework for the shared
 * module. A derived page then calls InitAdmin, which works out the portal alias, portal, culture,
 * tab and module from the request. It checks edit rights, redirecting to login when they are
 * missing, prepares the view and licensing URLs, and finally emits a g_dnnsfState script variable
 * built by GetAppStateJson. The URL helpers and include resolvers read Portal, Tab, Module,
 * CommPrefix and AppInfo, so they only work after InitAdmin has set them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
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
using SelteRo.Common2.Services.Licensing.v1;
using PlantAnApp.Licensing.Model;

namespace SelteRo.Common2.EntryPoint
{
#pragma warning disable 612

    /// <summary>
    /// Admin pages injectable using Common2 DI
    /// </summary>
    public class InjectableAdminPage : System.Web.UI.Page
    {
        /// <summary>
        /// Built once per page from the factory keyed "SelteRo/Common2"; it supplies the service
        /// root used by ResolveCommonSecureLibraryInclude.
        /// </summary>
        private readonly IModuleServicesFramework common2ServicesFramework;

        /// <summary>
        /// Properties marked IoCService are filled by ResolveAllServices in the constructor, before
        /// any page lifecycle event runs.
        /// </summary>
        [IoCService]
        protected IHttpRuntimeService RuntimeService { get; set; }

        [IoCService]
        protected IPlantAnAppIntegration PlantAnAppIntegration { get; set; }

        [IoCService]
        protected IModulePermissionService ModulePermissionService { get; set; }

        [IoCService]
        protected IPortalService PortalService { get; set; }

        [IoCService]
        protected ILicensingService licensingService { get; set; }

        protected PortalAliasInfo PortalAlias { get; set; }

        protected PortalSettings Portal { get; set; }
        protected TabInfo Tab { get; set; }
        protected ModuleInfo Module { get; set; }
        protected UserInfo DnnUser { get; set; }
        protected string StrAlias { get; set; }
        protected string CommPrefix { get; set; }
        /// <summary>
        /// Falls back to "en-us" until InitAdmin has set Portal; after that the portal service
        /// supplies the culture code.
        /// </summary>
        protected string Locale => Portal == null ? "en-us" : PortalService.GetPortalCultureCode(Portal);
        protected string UnlockTrialUrl { get; set; }
        protected string ActivateUrl { get; set; }
        protected string ActivateUrl3 { get; set; }
        protected string ViewUrl { get; set; }

        protected AppInfo AppInfo { get; set; }

        /// <summary>
        /// CommonUrl and CommonPath dereference AppInfo, so they cannot be read before InitAdmin
        /// assigns it.
        /// </summary>
        protected string CommonUrl => AppInfo.CommonUrl;

        protected string CommonPath => AppInfo.CommonPath;

        /// <summary>
        /// Derived pages can override this to force debug mode; GetAppStateJson ORs it with
        /// AppInfo.IsDebug.
        /// </summary>
        protected virtual bool IsDebug => false;

        /// <summary>
        /// True at Medium trust or any lower level, because the hosting permission enum orders its
        /// levels from None up to Unrestricted.
        /// </summary>
        protected bool IsMediumTrust => HostingUtils.GetCurrentTrustLevel() <= System.Web.AspNetHostingPermissionLevel.Medium;

        /// <summary>
        /// Filled by the DNS lookup in InitAdmin; it stays null when that lookup throws.
        /// </summary>
        protected string ServerIps { get; set; }

        public InjectableAdminPage()
        {
            // Resolution runs in the constructor, so every service property is ready for InitAdmin
            // and the later page events.
            GlobalContainer.HttpContextProvider.ResolveAllServices(this);

            IModuleServicesFrameworkFactory injectFrameworkFactory =
                GlobalContainer.HttpContextProvider.Resolve<IModuleServicesFrameworkFactory>(false);

            // The key passed to the factory selects the module whose service root
            // ResolveCommonSecureLibraryInclude builds on.
            common2ServicesFramework =
                injectFrameworkFactory.Create("SelteRo/Common2");
        }


        protected bool CanAdmin(UserInfo userInfo, PortalSettings portalSettings, ModuleInfo moduleInfo)
        {
            // The integration check is tried first and short-circuits; module EDIT permission is
            // the second way to qualify.
            if (PlantAnAppIntegration.CanAdmin(userInfo))
                return true;
            
            if (ModulePermissionService.HasModuleEditAccess(moduleInfo, "EDIT"))
                return true;

            return false;
        }

        public string GetModuleUrl(int tabId, int modId, string ctl, NameValueCollection query)
        {
            // The module id goes in as an extra path parameter next to the control key, and the
            // collection is appended through ToQueryString.
            return Globals.NavigateURL(tabId, ctl, "mid=" + modId, query.ToQueryString());
        }

        public string GetAdminUrl(string pageName, string param1, string val1)
        {
            // Example: GetAdminUrl("Edit.aspx", "id", "5") wraps the pair in a one-entry
            // collection, which the overload appends after "&" to the standard admin parameters.
            NameValueCollection queryString = new NameValueCollection();
            queryString[param1] = val1;
            return GetAdminUrl(pageName, queryString);
        }

        public string GetAdminUrl(string pageName, NameValueCollection queryString = null)
        {
            // Needs Module, Tab and Portal from InitAdmin. The fixed parameters carry module, tab,
            // current locale, iframe mode, comm prefix, portal and alias, so a page opened through
            // this URL can rebuild the same context in its own InitAdmin.
            string adminUrl =
                $"{TemplateSourceDirectory}/{pageName}" +
                $"?_mid={Module.ModuleID}" +
                $"&_tabid={Tab.TabID}" +
                $"&language={ComponentBase<ILocaleController,LocaleController>.Instance.GetCurrentLocale(Tab.PortalID).Code}" + 
                $"&mode=iframe" + 
                $"&comm-prefix={CommPrefix}" +
                $"&portalid={Portal.PortalId}" +
                $"&_aliasid={Portal.GetPortalAlias().PortalAliasId}";

            if (queryString != null)
                adminUrl += "&" + queryString.ToQueryString();

            return adminUrl;
        }

        public string GetApiUrl(string method, NameValueCollection parameters = null)
        {
            StringBuilder apiUrl = new StringBuilder();
            // Example: method "save", module 12, alias 3 and parameters {a: "x y"} give
            // "{TemplateSourceDirectory}/AdminApi.ashx?method=save&mid=12&_aliasid=3&a=x+y"; the
            // extra keys and values are encoded by HttpUtility.UrlEncode.
            apiUrl.AppendFormat(
                    "{0}/AdminApi.ashx?method={1}&mid={2}&_aliasid={3}", 
                    TemplateSourceDirectory, method, 
                    Module.ModuleID, Portal.GetPortalAlias().PortalAliasId);

            if (parameters != null)
            {
                foreach (string key in parameters)
                {
                    apiUrl.AppendFormat("&{0}={1}", 
                        System.Web.HttpUtility.UrlEncode(key), 
                        System.Web.HttpUtility.UrlEncode(parameters[key]));
                }
            }

            return apiUrl.ToString();
        }

        /// <summary>
        /// The steps run in a fixed order because each one needs the previous result: alias, then
        /// portal, then culture, tab and module, then the permission check, and only then the URLs
        /// and the state script. A missing alias or portal throws instead of carrying on with a
        /// partial context.
        /// </summary>
        protected void InitAdmin(Type controller, AppInfo appInfo, Action<IDictionary<string, object>> fnJsData = null)
        {
            AppInfo = appInfo;
            StrAlias = PortalService.GetCurrentPortalAliasStr(System.Web.HttpContext.Current);

            if (string.IsNullOrEmpty(StrAlias))
                throw new Exception("Invalid portal alias.");

            Portal = PortalService.GetCurrentPortal(StrAlias);

            if (Portal == null)
                throw new Exception("Invalid portal " + StrAlias);

            PortalAlias = Portal.PortalAlias;
            if (PortalAlias == null)
                throw new Exception("Invalid portal alias " + StrAlias);

            {
                // The culture is chosen in this order: an explicit language query value, else a
                // culture code parsed from the alias, else the portal default language. If all of
                // them are null, the thread culture stays as it was.
                if (!string.IsNullOrEmpty(Request.QueryString["language"]))
                {
                    UICulture = Culture = Request.QueryString["language"];
                }
                else
                {
                    string locale = LocaleUtils.ParseCultureCodeFromAlias(Portal);
                    if (locale == null)
                    {
                        locale = Portal.DefaultLanguage;
                    }

                    if (locale != null)
                    {
                        UICulture = Culture = locale;
                    }
                }
            }

            int tabId;
            // A missing or non-numeric _tabId leaves Tab null, and Module too, because the module
            // lookup below requires a tab.
            if (Request.QueryString["_tabId"] != null && Int32.TryParse(Request.QueryString["_tabId"], out tabId))
            {
                Tab = ServiceLocator<ITabController, TabController>.Instance.GetTab(tabId, Portal.PortalId, false);
            }

            int modId;
            if (Tab != null && Request.QueryString["_mid"] != null && Int32.TryParse(Request.QueryString["_mid"], out modId))
            {
                Module = ServiceLocator<IModuleController, ModuleController>.Instance.GetModule(modId, Tab != null ? Tab.TabID : -1, false);
            }

            // unspecified module id and module is tab module??
            if (Module != null && Module.TabID == -1)
            {
                // try to return the real instance of it, not the tab modulr
                var mods = ServiceLocator<IModuleController, ModuleController>.Instance.GetTabModulesByModule(Module.ModuleID);
                // A module with TabID -1 is replaced by the first tab placement of the same module
                // id; if there are no placements, the original object stays.
                if (mods.Count > 0)
                {
                    Module = mods[0];
                }
            }

            // Kept as received and echoed into admin URLs and ActivateUrl3, so the prefix survives
            // navigation between admin pages.
            CommPrefix = Request.QueryString["comm-prefix"];

            DnnUser = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo();
            // A user without rights is sent to login with the current raw URL as the return
            // target, and the method stops there, so no state script is registered.
            bool isAdmin = CanAdmin(DnnUser, Portal, Module);
            if (!isAdmin)
            {
                Response.Redirect(Globals.LoginURL(System.Web.HttpUtility.UrlEncode(Request.RawUrl), false));
                return;
            }

            // A returnurl value is only used after it passes DNN's ValidReturnUrl. Otherwise
            // ViewUrl falls back to the tab's URL, and without a tab to the application root with
            // its trailing slash trimmed, so a root application yields "".
            string returnUrl = string.IsNullOrEmpty(Request.QueryString["returnurl"])
                ? null
                : DotNetNuke.Common.Utilities.UrlUtils.ValidReturnUrl(Request.QueryString["returnurl"]);

            if (!string.IsNullOrEmpty(returnUrl))
            {
                ViewUrl = returnUrl;
            }
            else if (Tab != null)
            {
                ViewUrl = Globals.NavigateURL(Tab.TabID);
            }
            else
            {
                ViewUrl = System.Web.HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');
            }
            {
                // The controller's assembly-qualified type name goes in t, and the return URL gets
                // "#refresh" appended before it is encoded.
                UnlockTrialUrl = TemplateSourceDirectory + "/RegCore/UnlockTrial.aspx?t=" + System.Web.HttpUtility.UrlEncode(controller.AssemblyQualifiedName) + "&rurl=" + System.Web.HttpUtility.UrlEncode(Request.RawUrl + "#refresh");
                ActivateUrl = TemplateSourceDirectory + "/RegCore/Activation.aspx?t=" + System.Web.HttpUtility.UrlEncode(controller.AssemblyQualifiedName) + "&rurl=" + System.Web.HttpUtility.UrlEncode(Request.RawUrl + "#refresh");
                ActivateUrl3 = TemplateSourceDirectory + "/RegCore/Activate.aspx?returnurl=" + System.Web.HttpUtility.UrlEncode(Request.RawUrl);
                if (Request.QueryString["comm-prefix"] != null)
                {
                    ActivateUrl3 = ActivateUrl3 + "&comm-prefix=" + Request.QueryString["comm-prefix"];
                }
            }

            #region Server IPs

            try
            {
                // Resolves the request host through DNS and joins the distinct addresses with ";
                // ", so two addresses give "a; b". Any failure is swallowed and ServerIps keeps
                // its previous value.
                ServerIps = string.Join("; ", Dns.GetHostEntry(Request.Url.Host).AddressList.Select(x => x.ToString()).Distinct().ToArray());
            }
            catch
            {
            }

            #endregion

            // Runs last so that the state includes the ViewUrl and ServerIps values set above.
            RegisterJson("g_dnnsfState", GetAppStateJson(fnJsData));
        }

        #region util methods

        protected string ResolvePageUrl(string relativeUrl)
        {
            // The build number is added as v, so the URL changes with each build.
            return $"{Page.ResolveUrl(relativeUrl)}?v={AppInfo.Build}";
        }

        protected string ResolveInclude(string relativePath, string relativePathForDebug = null)
        {
            // Example: "/js/app.js" becomes "{BaseUrl}/static/js/app.js?v={Build}"; the leading
            // slash is trimmed to avoid a double slash.
            return $"{AppInfo.BaseUrl}/static/{relativePath.TrimStart('/')}?v={AppInfo.Build}";
        }

        protected string ResolveCommonInclude(string relativePath, string relativePathForDebug = null)
        {
            // The shared module's static files sit under the application's virtual root, which is
            // trimmed so a root application does not produce "//".
            return $"{System.Web.HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/')}" + 
                   $"/DesktopModules/SelteRo/Common/static/{relativePath.TrimStart('/')}?v={AppInfo.Build}";
        }

        protected virtual string ResolveCommonSecureLibraryInclude(string library, string version)
        {
            // Requires Module from InitAdmin; the service root of the framework created in the
            // constructor prefixes the SecureStaticFiles route.
            return common2ServicesFramework.GetServiceRoot() +
                   $"SecureStaticFiles/Get?library={library}&version={version}&ModuleId={Module.ModuleID}&TabId={Module.TabID}";
        }

        protected void RegisterJson(string varName, object obj)
        {
            // The result is a head script such as "var g_dnnsfState = {...};", so varName has to
            // be a valid JavaScript identifier.
            string json = JsonUtil.SerializeObject(obj, false);
            ClientResManager.RegisterHeadJsScript(Page, AppInfo, $"var {varName} = {json};");
        }

        #endregion

        #region internal methods

        private Dictionary<string, object> GetAppStateJson(Action<IDictionary<string, object>> fnJsData)
        {
            // adminUrl becomes the current request URL with the mode parameter removed and the
            // locale cleared, built as a relative URL.
            DnnUrl baseUrl = new DnnUrl(Request.Url, '/');
            baseUrl.QueryString.Remove("mode");
            baseUrl.Locale = "";

            Dictionary<string, object> json = new Dictionary<string, object>();
            json["adminApi"] = AppInfo.BaseUrl + "/AdminApi.ashx";
            json["apiVersion"] = AppInfo.ApiVersion;
            json["buildDate"] = GetBuildDate(AppInfo).ToUniversalTime().ToString("o");
            json["appUrl"] = AppInfo.BaseUrl;
            json["appVirtualPath"] = System.Web.HttpRuntime.AppDomainAppVirtualPath;
            json["siteRoot"] = DotNetNuke.Framework.ServicesFramework.GetServiceFrameworkRoot();
            json["commonUrl"] = AppInfo.CommonUrl;
            json["isDebug"] = IsDebug || AppInfo.IsDebug;
            json["isIframe"] = Request.QueryString["mode"] == "iframe";
            json["adminUrl"] = baseUrl.Build(UriKind.Relative, false, false, '/');
            json["viewUrl"] = ViewUrl;
            // The portal is looked up again from the HTTP context; the value is -1 when none is
            // found.
            json["portalId"] = PortalService.GetCurrentPortal(System.Web.HttpContext.Current)?.PortalId ?? -1;
            json["tabId"] = (Tab == null ? -1 : Tab.TabID);
            json["moduleId"] = (Module == null ? -1 : Module.ModuleID);
            json["version"] = AppInfo.Build;
            json["dnnVersion"] = DotNetNuke.Common.Globals.DataBaseVersion;

            // Reports https both for a direct TLS connection and for SSL that is offloaded in
            // front of the server.
            bool isSecureConnection = DotNetNuke.Common.Utilities.UrlUtils.IsSecureConnectionOrSslOffload(System.Web.HttpContext.Current.Request);
            json["protocol"] = isSecureConnection ? "https" : "http";
            json["locale"] = ComponentBase<ILocaleController,LocaleController>.Instance.GetCurrentLocale(Portal.PortalId).Code;
            json["alias"] = StrAlias;
            json["aliasid"] = Portal.GetPortalAlias().PortalAliasId;
            // Example: alias "host/child" gives "host"; an alias without a slash is used whole.
            json["rootAlias"] = StrAlias.IndexOf('/') != -1 ? StrAlias.Substring(0, StrAlias.IndexOf('/')) : StrAlias;

            json["productName"] = AppInfo.Name;
            json["productCode"] = AppInfo.Code;
            json["currentVersion"] = AppInfo.Version;
            json["buyUrl"] = AppInfo.BuyUrl;
            json["upgradeUrl"] = AppInfo.UpgradeUrl;
            json["isSuperUser"] = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().IsSuperUser;
            json["isPortalAdmin"] = ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().IsInRole(Portal.AdministratorRoleName);
            json["serverIps"] = ServerIps;

            json["isMediumTrust"] = IsMediumTrust;
            json["is64Bit"] = Environment.Is64BitProcess;
            json["isAzureAppService"] = RuntimeService?.IsAzureAppService() ?? false;

            // Both feature lists are lazy LINQ queries, filtered by feature type and lower-cased,
            // that run when the dictionary is serialized; each one calls GetLicenseFeatures
            // separately.
            json["licensedFeatureFlags"] = this.licensingService.GetLicenseFeatures()
                .Where(x => x.Name == FeatureType.FeatureFlag).Select(x => x.Value.ToLower());

            json["licensedFeaturePackages"] = this.licensingService.GetLicenseFeatures()
                .Where(x => x.Name == FeatureType.Package).Select(x => x.Value.ToLower());

            // The callback runs after every built-in key is set, so it can add keys or overwrite
            // any of them.
            if (fnJsData != null)
                fnJsData(json);

            return json;
        }

        private DateTime GetBuildDate(AppInfo appInfo)
        {
            // Fallback order: an explicit build date, then the last write time of the assembly
            // holding the type AppBase returns for the app code, then the executing assembly. File
            // times are local, and the caller converts them to UTC.
            if (AppInfo.BuildDate.HasValue)
                return AppInfo.BuildDate.Value;

            Type appType = AppBase.GetAppType(appInfo.Code);
            if (appType != null)
            {
                return File.GetLastWriteTime(appType.Assembly.Location);
            }

            return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location);
        }
        #endregion
    }
}
