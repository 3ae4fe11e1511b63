// Stand-in for DNN's DotNetNuke.Common.Globals: the site's paths and state, set by the host at start, and its URL helpers.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Common
{
    public static partial class Globals
    {
        public enum UpgradeStatus { None, Install, Upgrade, Error, Unknown }

        private static string applicationMapPath;
        private static string applicationPath;

        /// <summary>The site's folder on disk, without a trailing separator.</summary>
        public static string ApplicationMapPath
        {
            get => applicationMapPath ?? (HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\');
            set => applicationMapPath = value?.TrimEnd('/', '\\');
        }

        /// <summary>The site's root service provider, published by the host after the startups ran.</summary>
        public static IServiceProvider DependencyProvider { get; set; }

        /// <summary>The site's virtual path: "" at the root, else "/app".</summary>
        public static string ApplicationPath
        {
            get => applicationPath ?? (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/');
            set => applicationPath = value?.TrimEnd('/');
        }

        public static string HostPath => ApplicationPath + "/Portals/_default/";

        public static string HostMapPath => System.IO.Path.Combine(ApplicationMapPath, "Portals", "_default") + System.IO.Path.DirectorySeparatorChar;

        public static string ServerName { get; set; } = Environment.MachineName;

        public static string IISAppName { get; set; } = HostingEnvironment.ApplicationID ?? "";

        public static Version DataBaseVersion { get; set; }

        public static UpgradeStatus Status { get; set; } = UpgradeStatus.None;

        public static PortalSettings GetPortalSettings() => PortalSettings.Current;

        /// <summary>The link as given unless clicks are tracked; else the LinkClick handler URL for it.</summary>
        public static string LinkClick(string link, int tabId, int moduleId, bool trackClicks) =>
            LinkClick(link, tabId, moduleId, trackClicks, false, PortalSettings.Current?.PortalId ?? -1, false, "");

        public static string LinkClick(string link, int tabId, int moduleId, bool trackClicks, bool forceDownload, int portalId, bool enableUrlLanguage, string portalGuid)
        {
            if (string.IsNullOrEmpty(link))
                return "";
            var isFileOrTab = link.StartsWith("FileID=", StringComparison.OrdinalIgnoreCase) || int.TryParse(link, out _);
            if (!trackClicks && !forceDownload && !isFileOrTab)
                return link;
            var url = ApplicationPath + "/LinkClick.aspx?link=" + HttpUtility.UrlEncode(link) + "&tabid=" + tabId;
            if (moduleId != -1)
                url += "&mid=" + moduleId;
            if (portalId != -1)
                url += "&portalid=" + portalId;
            if (forceDownload)
                url += "&forcedownload=true";
            return url;
        }

        /// <summary>Puts "http://" before a URL that has no scheme.</summary>
        public static string AddHTTP(string strURL)
        {
            if (string.IsNullOrEmpty(strURL) || strURL.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) || strURL.StartsWith("\\\\")
                || Regex.IsMatch(strURL, "^[a-z][a-z0-9+.-]*://", RegexOptions.IgnoreCase))
                return strURL;
            return "http://" + strURL.TrimStart('/');
        }

        /// <summary>The name with every character other than letters and digits removed.</summary>
        public static string CleanName(string name) => Regex.Replace(name ?? "", "[^A-Za-z0-9]", "");

        /// <summary>A web request that goes through the host's proxy when one is set.</summary>
        public static HttpWebRequest GetExternalRequest(string address)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.UserAgent = "DotNetNuke";
            request.Timeout = new Entities.Controllers.HostSettingsService().GetInteger("WebRequestTimeout", 10000);
            if (!string.IsNullOrEmpty(Host.ProxyServer))
            {
                var proxy = new WebProxy(Host.ProxyServer, Host.ProxyPort);
                if (!string.IsNullOrEmpty(Host.ProxyUsername))
                    proxy.Credentials = new NetworkCredential(Host.ProxyUsername, Host.ProxyPassword);
                request.Proxy = proxy;
            }
            return request;
        }

        /// <summary>The parent's path followed by "//" and the tab name without characters other than letters, digits and "_".</summary>
        public static string GenerateTabPath(int parentId, string tabName)
        {
            var parent = InMemorySite.Tabs.ToList().FirstOrDefault(t => t.TabID == parentId);
            return (parent?.TabPath ?? "") + "//" + Regex.Replace(tabName ?? "", @"\W", "");
        }

        /// <summary>The portal's login page (the "LoginTabId" setting) unless overridden, else the Login control of the current page. The return URL comes encoded.</summary>
        public static string LoginURL(string returnUrl, bool overrideSetting)
        {
            var parameters = string.IsNullOrEmpty(returnUrl) ? new string[0] : new[] { "returnurl=" + returnUrl };
            var settings = PortalSettings.Current;
            var loginTab = settings == null ? -1 : int.TryParse(PortalController.GetPortalSetting("LoginTabId", settings.PortalId, "-1"), out var id) ? id : -1;
            var navigation = new NavigationManager();
            return !overrideSetting && loginTab > 0
                ? navigation.NavigateURL(loginTab, "", parameters)
                : navigation.NavigateURL(settings?.ActiveTab?.TabID ?? -1, "Login", parameters);
        }

        /// <summary>The named element of the XML content.</summary>
        public static XmlNode GetContent(string content, string elementName)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(content);
            return document.SelectSingleNode(elementName);
        }

        public static string NavigateURL(int tabID) => new NavigationManager().NavigateURL(tabID);

        public static string NavigateURL(int tabID, string controlKey, params string[] additionalParameters) =>
            new NavigationManager().NavigateURL(tabID, controlKey, additionalParameters);
    }
}
