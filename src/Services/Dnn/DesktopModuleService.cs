/*
 * Exposes DNN desktop module lookup and portal assignment through IDesktopModuleService while
 * inheriting DesktopModuleController. The public methods forward to the controller's static
 * members. Only DeleteDesktopModule uses the inherited instance method, and it is implemented
 * explicitly, so it is reachable only through the interface.
 */
using System.Collections.Generic;
using DotNetNuke.Entities.Modules;

namespace SelteRo.Common2.Services.Dnn
{
    public class DesktopModuleService : DesktopModuleController, IDesktopModuleService
    {
        public SortedList<string, PortalDesktopModuleInfo> GetPortalDesktopModules(int portalId)
        {
            return DesktopModuleController.GetPortalDesktopModules(portalId);
        }

        public Dictionary<int, DesktopModuleInfo> GetDesktopModules(int portalId)
        {
            return DesktopModuleController.GetDesktopModules(portalId);
        }

        public DesktopModuleInfo GetDesktopModule(int desktopModuleId, int portalId)
        {
            return DesktopModuleController.GetDesktopModule(desktopModuleId, portalId);
        }

        [System.Obsolete("Use GetDesktopModuleByModuleName as Friendly Name should only be used for display purposes.")]
        public DesktopModuleInfo GetDesktopModuleByFriendlyName(string friendlyName)
        {
            return DesktopModuleController.GetDesktopModuleByFriendlyName(friendlyName);
        }

        void IDesktopModuleService.DeleteDesktopModule(int desktopModuleID)
        {
            base.DeleteDesktopModule(desktopModuleID);
        }

        public bool IsModuleInstalled(string friendlyName)
        {
            // Checks by friendly name through the obsolete lookup, so a module counts as installed
            // whenever that lookup returns non-null.
            return GetDesktopModuleByFriendlyName(friendlyName) != null;
        }

        public PortalDesktopModuleInfo GetPortalDesktopModule(int portalId, int desktopModuleId)
        {
            return DesktopModuleController.GetPortalDesktopModule(portalId, desktopModuleId);
        }

        public int AddDesktopModuleToPortal(int portalId, int desktopModuleId)
        {
            // Both boolean arguments of the DNN call are fixed to true, and the int DNN returns is
            // passed back unchanged.
            return DesktopModuleController.AddDesktopModuleToPortal(portalId, desktopModuleId, true, true);
        }
        public DesktopModuleInfo GetDesktopModuleByModuleName(string moduleName, int portalId)
        {
            return DesktopModuleController.GetDesktopModuleByModuleName(moduleName, portalId);
        }
    }
}
