// Stand-in for DNN's navigation manager: page URLs in DNN's path form (/Page/tabid/1/ctl/Key/name/value/Default.aspx).
using System.Collections.Generic;
using System.Linq;
using System.Web;
using DotNetNuke.Abstractions;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;

namespace DotNetNuke.Common
{
    public class NavigationManager : INavigationManager
    {
        private static int CurrentTabId => PortalSettings.Current?.ActiveTab?.TabID ?? -1;

        public string NavigateURL() => Build(CurrentTabId, false, PortalSettings.Current, "", null, null, null);
        public string NavigateURL(int tabID) => Build(tabID, false, PortalSettings.Current, "", null, null, null);
        public string NavigateURL(int tabID, bool isSuperTab) => Build(tabID, isSuperTab, PortalSettings.Current, "", null, null, null);
        public string NavigateURL(string controlKey) => Build(CurrentTabId, false, PortalSettings.Current, controlKey, null, null, null);
        public string NavigateURL(string controlKey, params string[] additionalParameters) => Build(CurrentTabId, false, PortalSettings.Current, controlKey, null, null, additionalParameters);
        public string NavigateURL(int tabID, string controlKey) => Build(tabID, false, PortalSettings.Current, controlKey, null, null, null);
        public string NavigateURL(int tabID, string controlKey, params string[] additionalParameters) => Build(tabID, false, PortalSettings.Current, controlKey, null, null, additionalParameters);
        public string NavigateURL(int tabID, IPortalSettings settings, string controlKey, params string[] additionalParameters) => Build(tabID, false, settings, controlKey, null, null, additionalParameters);
        public string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, params string[] additionalParameters) => Build(tabID, isSuperTab, settings, controlKey, null, null, additionalParameters);
        public string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, params string[] additionalParameters) => Build(tabID, isSuperTab, settings, controlKey, language, null, additionalParameters);

        /// <summary>
        /// "/{page path}/tabid/{id}", then "/ctl/{key}", "/language/{code}", each parameter ("name=value" or a
        /// bare segment) as path segments, and the page name (Default.aspx unless given). A super tab names its portal.
        /// </summary>
        public string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, string pageName, params string[] additionalParameters) =>
            Build(tabID, isSuperTab, settings, controlKey, language, pageName, additionalParameters);

        private static string Build(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, string pageName, string[] additionalParameters)
        {
            var tab = new TabController().GetTab(tabID, -1, false);
            var segments = new List<string>();
            if (!string.IsNullOrEmpty(tab?.TabPath))
                segments.AddRange(tab.TabPath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries));
            segments.Add("tabid");
            segments.Add(tabID.ToString());
            if (!string.IsNullOrEmpty(controlKey))
                segments.AddRange(new[] { "ctl", controlKey });
            if (!string.IsNullOrEmpty(language))
                segments.AddRange(new[] { "language", language });
            if (isSuperTab && settings != null)
                segments.AddRange(new[] { "portalid", settings.PortalId.ToString() });
            foreach (var parameter in (additionalParameters ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)))
                segments.AddRange(parameter.Split(new[] { '=' }, 2).Select(HttpUtility.UrlPathEncode));
            // The URL is a path under the application, with no scheme or host, and it never passes
            // through a friendly-URL provider, so it always keeps the tabid segments and a page
            // name; DNN hands its URLs to its friendly-URL provider, which can give a shorter path
            // or a full URL with the site's alias.
            return Globals.ApplicationPath + "/" + string.Join("/", segments) + "/" + (string.IsNullOrEmpty(pageName) ? "Default.aspx" : pageName);
        }
    }
}
