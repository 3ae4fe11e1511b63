/*
 * Forwards page permission checks, lookups and saves to DNN's static TabPermissionController.
 * Permission definitions are looked up through a PermissionController instance created in the
 * constructor. GetTabViewPermission is GetTabPermission with the "VIEW" key.
 */
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security.Permissions;
using System.Linq;

namespace SelteRo.Common2.Services.Dnn
{
    public class TabPermissionService : ITabPermissionService
    {
        private PermissionController permissionController;

        public TabPermissionService()
        {
            this.permissionController = new PermissionController();
        }

        public bool CanViewPage(TabInfo currentPage)
        {
            return TabPermissionController.CanViewPage(currentPage);
        }

        public bool CanManagePage(TabInfo currentPage)
        {
            return TabPermissionController.CanManagePage(currentPage);
        }

        public bool HasTabPermission(TabPermissionCollection tabPermissions, string permissionKey)
        {
            return TabPermissionController.HasTabPermission(tabPermissions, permissionKey);
        }

        public TabPermissionCollection GetTabPermissions(int tabId, int portalId)
        {
            return TabPermissionController.GetTabPermissions(tabId, portalId);
        }

        public void SaveTabPermissions(TabInfo tab)
        {
            TabPermissionController.SaveTabPermissions(tab);
        }

        public PermissionInfo GetTabPermission(string permissionKey)
        {
           // Searches definitions under the "SYSTEM_TAB" code and returns the first match for the
           // key, or null when none matches.
           return permissionController.GetPermissionByCodeAndKey("SYSTEM_TAB", permissionKey).Cast<PermissionInfo>().FirstOrDefault();

        }

        public PermissionInfo GetTabViewPermission()
        {
            return this.GetTabPermission("VIEW");
        }
    }
}
