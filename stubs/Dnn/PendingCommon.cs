// Stand-in for the DNN types the common services need before the full DNN stand-in lands (portal settings, file info, upgrade status, LinkClick); to be reconciled with it.
using System;
using System.Web;

namespace DotNetNuke.Abstractions
{
    /// <summary>Builds page URLs (imported by IGlobalsService; no member used there).</summary>
    public interface INavigationManager
    {
    }
}

namespace DotNetNuke.Abstractions.Application
{
    public enum UpgradeStatus
    {
        None,
        Install,
        Upgrade,
        Error,
        Unknown
    }
}

namespace DotNetNuke.Entities.Portals
{
    public partial class PortalSettings : DotNetNuke.Abstractions.Portals.IPortalSettings
    {
        public PortalSettings()
        {
        }

        public PortalSettings(int portalId)
        {
            PortalId = portalId;
        }

        public int PortalId { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public string HomeDirectory { get; set; }
    }
}

namespace DotNetNuke.Services.FileSystem
{
    public interface IFileInfo
    {
        int FileId { get; }
        string FileName { get; }
        string RelativePath { get; }
        int PortalId { get; }
        string PhysicalPath { get; }
    }
}

namespace DotNetNuke.Common
{
    public static partial class Globals
    {
        /// <summary>
        /// The site's link to a file, page or URL: LinkClick.aspx with the link and the options
        /// that apply (tab, module, portal, download).
        /// </summary>
        public static string LinkClick(string link, int tabId, int moduleId, bool trackClicks, bool forceDownload, int portalId, bool enableUrlLanguage, string portalGuid)
        {
            var url = (HttpRuntime.AppDomainAppVirtualPath ?? "/").TrimEnd('/') + "/LinkClick.aspx?link=" + HttpUtility.UrlEncode(link);
            if (tabId != -1)
                url += "&tabid=" + tabId;
            if (moduleId != -1)
                url += "&mid=" + moduleId;
            if (portalId != -1)
                url += "&portalid=" + portalId;
            if (forceDownload)
                url += "&forcedownload=true";
            return url;
        }
    }
}
