// Stand-in for DNN's DotNetNuke.Entities.Host.Host: the host's identity and proxy settings, held in memory.
using System;

namespace DotNetNuke.Entities.Host
{
    public class Host
    {
        public static int HostPortalID { get; set; } = 0;
        public static string GUID { get; set; } = Guid.NewGuid().ToString();
        public static string ProxyServer { get; set; } = string.Empty;
        public static int ProxyPort { get; set; }
        public static string ProxyUsername { get; set; } = string.Empty;
        public static string ProxyPassword { get; set; } = string.Empty;
    }
}

namespace DotNetNuke.Instrumentation
{
    /// <summary>Stand-in for DNN's instrumentation namespace (imported by src, no member used).</summary>
    public class LoggerSource
    {
    }
}
