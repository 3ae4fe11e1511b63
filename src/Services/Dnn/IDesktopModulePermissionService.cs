using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Wraps DNN desktop module permission storage; each write changes stored data right away.
    /// </summary>
    public interface IDesktopModulePermissionService
    {
        /// <summary>
        /// Adds the <paramref name="objDesktopModulePermission">perrmission</paramref> object
        /// </summary>
        /// <param name="objDesktopModulePermission"></param>
        /// <returns></returns>
        int AddDesktopModulePermission(DesktopModulePermissionInfo objDesktopModulePermission);

        /// <summary>
        /// Deletes the <paramref name="DesktopModulePermissionID">perrmission</paramref>.
        /// </summary>
        /// <param name="DesktopModulePermissionID"></param>
        void DeleteDesktopModulePermission(int DesktopModulePermissionID);

        /// <summary>
        /// Deletes the <paramref name="portalDesktopModuleID"></paramref>
        /// </summary>
        /// <param name="portalDesktopModuleID"></param>
        void DeleteDesktopModulePermissionsByPortalDesktopModuleId(int portalDesktopModuleID);

        /// <summary>
        /// Deletes the <paramref name="objUser"></paramref>
        /// </summary>
        /// <param name="objUser"></param>
        void DeleteDesktopModulePermissionsByUserId(UserInfo objUser);

        /// <summary>
        /// Gets the <paramref name="DesktopModulePermissionID"></paramref>
        /// </summary>
        /// <param name="DesktopModulePermissionID"></param>
        DesktopModulePermissionInfo GetDesktopModulePermission(int DesktopModulePermissionID);

        /// <summary>
        /// Gets the <paramref name="portalDesktopModuleID"></paramref>
        /// </summary>
        /// <param name="portalDesktopModuleID"></param>
        DesktopModulePermissionCollection GetDesktopModulePermissions(int portalDesktopModuleID);

        /// <summary>
        /// Verifies if the specified <paramref name="permissionKey"></paramref> exists in the <paramref name="objDesktopModulePermissions"/>
        /// </summary>
        /// <param name="objDesktopModulePermissions">The permissions collections</param>
        /// <param name="permissionKey">The key to verify</param>
        /// <returns></returns>
        bool HasDesktopModulePermission(DesktopModulePermissionCollection objDesktopModulePermissions, string permissionKey);

        /// <summary>
        /// Updates the <paramref name="objDesktopModulePermission"></paramref>
        /// </summary>
        /// <param name="objDesktopModulePermission"></param>
        void UpdateDesktopModulePermission(DesktopModulePermissionInfo objDesktopModulePermission);

        /// <summary>
        /// Gets the permission info based on the supplied <paramref name="permissionKey"></paramref>
        /// </summary>
        /// <param name="permissionKey">The key to search</param>
        /// <returns></returns>
        PermissionInfo GetDesktopModulePermission(string permissionKey);

        /// <summary>
        /// Returns the permission that controls who may deploy desktop modules.
        /// </summary>
        PermissionInfo GetDesktopModuleDeployPermission();
    }
}
