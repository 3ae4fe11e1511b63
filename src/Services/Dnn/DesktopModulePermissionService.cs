/*
 * Exposes DNN desktop module permission operations through IDesktopModulePermissionService. Most
 * methods forward directly to the static DesktopModulePermissionController. The
 * permission-definition lookups instead use a PermissionController instance that is created in the
 * constructor and kept for the service's lifetime.
 */
using System.Linq;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    public class DesktopModulePermissionService : IDesktopModulePermissionService
    {
        private PermissionController permissionController;
        public DesktopModulePermissionService()
        {
            permissionController = new PermissionController();
        }
        public int AddDesktopModulePermission(DesktopModulePermissionInfo desktopModulePermission)
        {
            return DesktopModulePermissionController.AddDesktopModulePermission(desktopModulePermission);
        }

        public void DeleteDesktopModulePermission(int desktopModulePermissionId)
        {
            DesktopModulePermissionController.DeleteDesktopModulePermission(desktopModulePermissionId);
        }

        public void DeleteDesktopModulePermissionsByPortalDesktopModuleId(int portalDesktopModuleId)
        {
            DesktopModulePermissionController.DeleteDesktopModulePermissionsByPortalDesktopModuleID(portalDesktopModuleId);
        }

        /// <summary>
        /// Passes the UserInfo object itself, not an id, to the DNN controller.
        /// </summary>
        public void DeleteDesktopModulePermissionsByUserId(UserInfo user)
        {
            DesktopModulePermissionController.DeleteDesktopModulePermissionsByUserID(user);
        }

        public DesktopModulePermissionInfo GetDesktopModulePermission(int DesktopModulePermissionId)
        {
            return DesktopModulePermissionController.GetDesktopModulePermission(DesktopModulePermissionId);
        }

        public DesktopModulePermissionCollection GetDesktopModulePermissions(int portalDesktopModuleId)
        {
            return DesktopModulePermissionController.GetDesktopModulePermissions(portalDesktopModuleId);
        }

        public bool HasDesktopModulePermission(DesktopModulePermissionCollection desktopModulePermissions, string permissionKey)
        {
            return DesktopModulePermissionController.HasDesktopModulePermission(desktopModulePermissions, permissionKey);
        }

        public void UpdateDesktopModulePermission(DesktopModulePermissionInfo desktopModulePermission)
        {
            DesktopModulePermissionController.UpdateDesktopModulePermission(desktopModulePermission);
        }

        public PermissionInfo GetDesktopModulePermission(string permissionKey)
        {
            // Looks up permission definitions under the SYSTEM_DESKTOPMODULE code with the given
            // key, and returns the first match or null when none exists. Unlike the int overload
            // of the same name, it returns a permission definition rather than a module permission
            // record.
            return permissionController.GetPermissionByCodeAndKey("SYSTEM_DESKTOPMODULE", permissionKey).Cast<PermissionInfo>().FirstOrDefault();
        }

        public PermissionInfo GetDesktopModuleDeployPermission()
        {
            // Shortcut for the DEPLOY key under that code; it returns null when no such definition
            // exists.
            return GetDesktopModulePermission("DEPLOY");
        }
    }
}
