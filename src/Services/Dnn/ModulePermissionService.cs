using System.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Wraps the static module permission checks behind IModulePermissionService; the three
    /// injected dependencies are used only by permission lookup and edit access.
    /// </summary>
    public class ModulePermissionService : IModulePermissionService
    {
        private readonly PermissionController permissionController;
        private readonly IPortalService portalService;
        private readonly IUserService userService;

        public ModulePermissionService(IPortalService portalService, IUserService userService)
        {
            this.permissionController = new PermissionController();
            this.portalService = portalService;
            this.userService = userService;
        }

        /// <summary>
        /// Determines whether user has view permission for the module.
        /// </summary>
        /// <param name="module">
        /// The module.
        /// </param>
        /// <returns>
        /// True if current user has permission to view the module.  
        ///   False otherwise.
        /// </returns>
        public bool CanViewModule(ModuleInfo module)
        {
            return ModulePermissionController.CanViewModule(module);
        }

        /// <summary>
        /// Determines whether the specified module is manageable.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns><c>true</c> if this instance current user can manage module; otherwise, <c>false</c>.</returns>
        public bool CanManageModule(ModuleInfo module)
        {
            return ModulePermissionController.CanManageModule(module);
        }

        /// <summary>
        /// Determines whether the specified module is administrative.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns><c>true</c> if this instance current user can admin module; otherwise, <c>false</c>.</returns>
        public bool CanAdminModule(ModuleInfo module)
        {
            return ModulePermissionController.CanAdminModule(module);
        }

        /// <summary>
        /// Saves modules the permissions.
        /// </summary>
        /// <param name="module">The module.</param>
        public void SaveModulePermissions(ModuleInfo module)
        {
            ModulePermissionController.SaveModulePermissions(module);
        }

        /// <summary>
        /// Gets the permission by key.
        /// </summary>
        /// <param name="permissionKey">The permission key.</param>
        /// <returns></returns>
        public PermissionInfo GetModulePermission(string permissionKey)
        {
            // Looks only under the "SYSTEM_MODULE_DEFINITION" code and takes the first match,
            // returning null when no permission has the key.
            return this.permissionController.GetPermissionByCodeAndKey("SYSTEM_MODULE_DEFINITION", permissionKey).Cast<PermissionInfo>().FirstOrDefault();
        }

        public PermissionInfo GetModuleViewPermission()
        {
            return GetModulePermission("VIEW");
        }

        public PermissionInfo GetModuleEditPermission()
        {
            return GetModulePermission("EDIT");
        }

        /// <summary>
        /// Gets the module permissions.
        /// </summary>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="tabId">The tab identifier.</param>
        /// <returns></returns>
        public ModulePermissionCollection GetModulePermissions(int moduleId, int tabId)
        {
            return ModulePermissionController.GetModulePermissions(moduleId, tabId);
        }

        public bool HasModuleEditAccess(ModuleInfo module, string permissionKey)
        {
            // With no module to check, edit access is granted only to members of the current
            // portal's administrator role, and permissionKey is ignored.
            if (module == null)
            {
                return this.userService.GetCurrentUserInfo().IsInRole(this.portalService.GetCurrentSettings().AdministratorRoleName);
            }
            else
            {
                // With a module, the decision is left to the module's own permissions at edit
                // level for the given key.
                return ModulePermissionController.HasModuleAccess(SecurityAccessLevel.Edit, permissionKey, module);
            }
        }
    }
}
