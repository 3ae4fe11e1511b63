/*
 * Checks and edits DNN page permissions: view and manage checks for a TabInfo, a key lookup within
 * a permission collection, loading and saving a tab's permissions, and permission definitions by
 * key.
 */
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    public interface ITabPermissionService
    {
        bool CanViewPage(TabInfo currentPage);
        bool CanManagePage(TabInfo currentPage);
        bool HasTabPermission(TabPermissionCollection tabPermissions, string permissionKey);
        TabPermissionCollection GetTabPermissions(int tabId, int portalId);
        void SaveTabPermissions(TabInfo tab);

        PermissionInfo GetTabPermission(string permissionKey);
        PermissionInfo GetTabViewPermission();
    }
}
