using System.Security.Principal;
using DotNetNuke.Abstractions;
using DotNetNuke.Abstractions.Clients;
using DotNetNuke.Abstractions.Localization;
using DotNetNuke.Abstractions.Modules;
using DotNetNuke.Abstractions.Pages;
using DotNetNuke.Abstractions.Portals;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Centralizes URL and Other Context info for anything needing to find/navigate either to or from DNN Pages
    /// </summary>
    public interface INavigationService : INavigationManager
    {
        /// <summary>
        /// Overload that also takes the portal settings when building the page URL.
        /// </summary>
        string NavigateURL(int tabId, IPortalSettings portalSettings);
    }
}
