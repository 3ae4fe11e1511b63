using SelteRo.Common2.Model.Dnn;
using DotNetNuke.Abstractions.Application;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Adds host portal id, guid and proxy settings on top of the host settings.
    /// </summary>
    public interface IHostService: IHostSettingsService
    {
        /// <summary>
        /// Get the host portal
        /// </summary>
        int HostPortalID { get; }

        /// <summary>
        /// Fetches the unique guid from the host
        /// </summary>
        string HostGuid { get; }

        /// <summary>
        /// Proxy settings for outgoing requests made by the host.
        /// </summary>
        ProxySettings GetProxySettings();
    }
}
