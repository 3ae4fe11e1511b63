/*
 * Exposes platform-wide values and helpers behind IGlobalsService. Most members forward to the
 * platform's static Globals, HtmlUtils, Localization and CachingProvider, while role ids, role
 * names and the common folder paths are fixed values computed here. Application info and status
 * info come in through the constructor and back the upgrade status, database version, map path and
 * edition check. The map path is read once and kept in a field, so CommonPath reuses it. The URL
 * helpers copy the given URL into a UriBuilder, rewrite its query and return a new Uri.
 */
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Abstractions.Application;
using DotNetNuke.Application;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Cache;
using DotNetNuke.Services.Localization;

namespace SelteRo.Common2.Services.Dnn {

    public class DnnGlobalsService : IGlobalsService {

        private readonly IApplicationInfo applicationInfo;
        private readonly IApplicationStatusInfo applicationStatusInfo;
        /// <summary>
        /// Filled on first read of ApplicationMapPath; a null result is not kept and is fetched
        /// again on the next read.
        /// </summary>
        private string _applicationMapPath;
        /// <summary>
        /// At the site root the virtual path "/" becomes "", which keeps CommonUrl from starting
        /// with a double slash.
        /// </summary>
        public string AppVirtualPath => System.Web.HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');
        /// <summary>
        /// GetDirectoryName drops the trailing separator, so the result names the Common folder
        /// itself rather than a path ending in a slash.
        /// </summary>
        public string CommonPath => System.IO.Path.GetDirectoryName(System.IO.Path.Combine(ApplicationMapPath, "DesktopModules/SelteRo/Common/"));
        /// <summary>
        /// For virtual path "/app" the combined path becomes "/app/DesktopModules/SelteRo/Common".
        /// At the root, AppVirtualPath is "" and the result is "/DesktopModules/SelteRo/Common".
        /// </summary>
        public string CommonUrl => "/" + System.IO.Path.Combine(AppVirtualPath, "DesktopModules/SelteRo/Common").Replace("\\", "/").TrimStart('/');
        public UpgradeStatus Status => applicationStatusInfo.Status;
        public string ApplicationMapPath => _applicationMapPath ?? (_applicationMapPath = GetApplicationMapPath());
        public string ApplicationPath => Globals.ApplicationPath;
        /// <summary>
        /// Each numeric role id is parsed from its string twin: AllUsers is -1, SuperUser is -2,
        /// UnauthUser is -3 and Nothing is -4.
        /// </summary>
        public int AllUsersRoleId => int.Parse(glbRoleIdAllUsers);
        public string glbRoleIdAllUsers => "-1";
        public string glbRoleAllUsersName => "All Users";
        public int SuperUserRoleId => int.Parse(glbRoleIdSuperUser);
        public string glbRoleIdSuperUser => "-2";
        public string glbRoleSuperUserName => "Superuser";
        public int UnauthUserRoleId => int.Parse(glbRoleIdUnauthUser);
        public string glbRoleIdUnauthUser => "-3";
        public string glbRoleUnauthUserName => "Unauthenticated Users";
        public int NothingRoleId => int.Parse(glbRoleIdNothing);
        public string glbRoleIdNothing => "-4";
        public string DefaultContentPaneName => "ContentPane";
        /// <summary>
        /// True during both install and upgrade, not only during install.
        /// </summary>
        public bool IsInstallStatus => applicationStatusInfo.Status == UpgradeStatus.Install || applicationStatusInfo.Status == UpgradeStatus.Upgrade;
        public System.Version DataBaseVersion {
            get {
                if (applicationStatusInfo.DatabaseVersion == null) {
                    // Status is read and discarded only when the version is null, before the
                    // version is read a second time.
                    _ = applicationStatusInfo.Status;
                }

                return applicationStatusInfo.DatabaseVersion;
            }
        }


        /// <summary>
        /// Builds two separate Application instances: one is used directly and one is passed to the
        /// status info.
        /// </summary>
        internal DnnGlobalsService() : this(new Application(), new ApplicationStatusInfo(new Application())) { }

        [System.Obsolete("Marked and not in use in 1.21. Remove in 1.22.")]
        public static IGlobalsService CreateTemporaryService() {
            return new DnnGlobalsService();
        }

        private Regex httpsReplace = new Regex(@"^http://", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        public DnnGlobalsService(IApplicationInfo applicationInfo, IApplicationStatusInfo applicationStatusInfo) {
            this.applicationInfo = applicationInfo;
            this.applicationStatusInfo = applicationStatusInfo;
        }

        public string LinkClick(string link, int tabId, int moduleId, bool trackClicks) {
            return Globals.LinkClick(link, tabId, moduleId, trackClicks);
        }

        public System.Uri SetPrintModeOrSkin(string url, bool printMode, bool noSkin) {
            var builder = new System.UriBuilder(url);
            SetPrintModeOrSkinInternal(builder, printMode, noSkin);
            return builder.Uri;
        }

        public System.Uri SetPrintModeOrSkin(System.Uri uri, bool printMode, bool noSkin) {
            var builder = new System.UriBuilder(uri);
            SetPrintModeOrSkinInternal(builder, printMode, noSkin);
            return builder.Uri;
        }

        /// <summary>
        /// Assigning through the indexer replaces any existing SkinSrc, ContainerSrc or
        /// dnnprintmode value instead of adding a duplicate. For example, "?a=1" with printMode set
        /// becomes "?a=1&amp;dnnprintmode=true".
        /// </summary>
        private void SetPrintModeOrSkinInternal(System.UriBuilder builder, bool printMode, bool noSkin) {
            var parsedQuery = HttpUtility.ParseQueryString(builder.Query);
            if (noSkin) {
                // Skin and container values are URL-encoded when the query is serialized again,
                // as are the existing query values.
                parsedQuery["SkinSrc"] = "[G]Skins/_default/No Skin";
                parsedQuery["ContainerSrc"] = "[G]Containers/_default/No Container";
            }
            
            if (printMode)
                parsedQuery["dnnprintmode"] = "true";

            builder.Query = parsedQuery.ToString();
        }

        public string AddHttp(string uriOrSchemeless) {
            return Globals.AddHTTP(uriOrSchemeless);
        }

        public string AddHttps(string uriOrSchemeless) {
            return httpsReplace.Replace(AddHttp(uriOrSchemeless), "https://");
        }

        public string CleanName(string moduleName) {
            return Globals.CleanName(moduleName);
        }

        public HttpWebRequest GetExternalRequest(string url) {
            return Globals.GetExternalRequest(url);
        }

        public string ServerName => Globals.ServerName;

        public string IISAppName => Globals.IISAppName;

        public string GenerateTabPath(int parentId, string tabName) {
            return Globals.GenerateTabPath(parentId, tabName);
        }

        public string LoginURL(string returnUrl, bool overrideSetting) {
            return Globals.LoginURL(returnUrl, overrideSetting);
        }

        public bool IsHtml(string content) {
            return HtmlUtils.IsHtml(content);
        }

        public string CurrentUICulture {
            // A new Localization instance is created on each read, as it is for CurrentCulture.
            get { return new Localization().CurrentUICulture; }
        }

        public string CurrentCulture {
            get { return new Localization().CurrentCulture; }
        }
        
        public string GetDnnCacheKey(string cacheKey) {
            return CachingProvider.GetCacheKey(cacheKey);
        }

        private string GetApplicationMapPath() {
            return applicationStatusInfo.ApplicationMapPath;
        }

        public bool IsCommunityEdition() {
            // The edition is decided by an exact, case-sensitive comparison of the application
            // name.
            return applicationInfo.Name == "DNNCORP.CE";
        }
    }
}
