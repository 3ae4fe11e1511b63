// Stand-in for DNN's DotNetNuke.Entities.Host.Host: the host's identity held in memory, and its proxy settings.
using System;
using DotNetNuke.Entities.Controllers;

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        public static int HostPortalID { get; set; } = 0;
        public static string GUID { get; set; } = Guid.NewGuid().ToString();
        // The proxy comes from the host settings of the same names.
        public static string ProxyServer => new HostSettingsService().GetString("ProxyServer", string.Empty);
        public static int ProxyPort => new HostSettingsService().GetInteger("ProxyPort");
        public static string ProxyUsername => new HostSettingsService().GetString("ProxyUsername", string.Empty);
        public static string ProxyPassword => new HostSettingsService().GetString("ProxyPassword", string.Empty);
    }
}

namespace DotNetNuke.Instrumentation
{
    /// <summary>Stand-in for DNN's instrumentation namespace (imported by src, no member used).</summary>
    public class LoggerSource
    {
    }
}
