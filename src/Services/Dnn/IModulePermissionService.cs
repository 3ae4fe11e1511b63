using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// The Can* checks apply to the current user only, so results differ from one request to the
    /// next.
    /// </summary>
    public interface IModulePermissionService
    {
        /// <summary>
        /// Determines whether the current user can view a specific module.
        /// </summary>
        /// <param name="module">The module to test.</param>
        /// <returns>True if the module can be viewed, otherwise false.</returns>
        bool CanViewModule(ModuleInfo module);

        /// <summary>
        /// Determines whether the current user can manage a specific module.
        /// </summary>
        /// <param name="module">The module to test.</param>
        /// <returns>True if the module can be managed, otherwise false.</returns>
        bool CanManageModule(ModuleInfo module);

        /// <summary>
        /// Determines whether the current user has the administer a specific module.
        /// </summary>
        /// <param name="module">The module to test.</param>
        /// <returns>True if the module can be administered, otherwise false.</returns>
        bool CanAdminModule(ModuleInfo module);

        /// <summary>
        /// Saves the modules permission.
        /// </summary>
        /// <param name="module"></param>
        void SaveModulePermissions(ModuleInfo module);

        /// <summary>
        /// Gets the modules permissions.
        /// </summary>
        /// <param name="moduleId"></param>
        /// <param name="tabId"></param>
        /// <returns></returns>
        ModulePermissionCollection GetModulePermissions(int moduleId, int tabId);

        /// <summary>
        /// Gets the module permission.
        /// </summary>
        /// <param name="permissionKey">The permission key.</param>
        /// <returns></returns>
        PermissionInfo GetModulePermission(string permissionKey);

        /// <summary>
        /// Gets the module view permission without looking it up by key.
        /// </summary>
        PermissionInfo GetModuleViewPermission();

        /// <summary>
        /// Gets the module edit permission without looking it up by key.
        /// </summary>
        PermissionInfo GetModuleEditPermission();

        /// <summary>
        /// Checks edit access to module for the given permission key.
        /// </summary>
        bool HasModuleEditAccess(ModuleInfo module, string permissionKey);
    }
}
