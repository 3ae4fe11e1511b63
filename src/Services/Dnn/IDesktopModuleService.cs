using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Desktop module lookups are per portal, so pass the portalId of the current site.
    /// </summary>
    public interface IDesktopModuleService
    {
        /// <summary>
        /// Keyed by string and kept sorted by that key, which sets the order when iterating.
        /// </summary>
        SortedList<string, PortalDesktopModuleInfo> GetPortalDesktopModules(int portalId);

        /// <summary>
        /// Keyed by desktop module id.
        /// </summary>
        Dictionary<int, DesktopModuleInfo> GetDesktopModules(int portalId);

        /// <summary>
        /// Needs both ids; a module id from one portal gives no result under another.
        /// </summary>
        DesktopModuleInfo GetDesktopModule(int desktopModuleId, int portalId);

        /// <summary>
        /// Friendly names are for display only; code that matches modules should use the module
        /// name.
        /// </summary>
        [System.Obsolete("Use GetDesktopModuleByModuleName as Friendly Name should only be used for display purposes.")]
        DesktopModuleInfo GetDesktopModuleByFriendlyName(string friendlyName);

        /// <summary>
        /// Gets a value indicating if the <paramref name="friendlyName"/> is installed.
        /// </summary>
        /// <param name="friendlyName">The module friendly name.</param>
        /// <returns><c>True</c> if installed, <c>False</c> otherwise.</returns>
        bool IsModuleInstalled(string friendlyName);

        /// <summary>
        /// Gets an instance of PortalDesktopModuleInfo for the given <paramref name="portalId"/> and <paramref name="desktopModuleId"/>
        /// </summary>
        /// <param name="portalId"></param>
        /// <param name="desktopModuleId"></param>
        /// <returns></returns>
        PortalDesktopModuleInfo GetPortalDesktopModule(int portalId, int desktopModuleId);

        /// <summary>
        /// Adds a desktop module to a portal.
        /// </summary>
        /// <param name="portalId">the id of the portal.</param>
        /// <param name="desktopModuleID">the id of the desktopmodule.</param>
        /// <returns>The id of the installed PortalDesktopModule.</returns>
        int AddDesktopModuleToPortal(int portalId, int desktopModuleID);

        /// <summary>
        /// Gets the by module.
        /// </summary>
        /// <param name="moduleName">Name of the module.</param>
        /// <param name="portalId">The portal id.</param>
        /// <returns></returns>
        DesktopModuleInfo GetDesktopModuleByModuleName(string moduleName, int portalId);

        /// <summary>
        /// Deletes the desktop module.
        /// </summary>
        /// <param name="desktopModuleID">The desktop module ID.</param>
        void DeleteDesktopModule(int desktopModuleID);
    }
}
