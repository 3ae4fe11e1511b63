// Stand-in for DNN's permissions: permission definitions and the tab, module, desktop module and folder permissions, checked against the request's user.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.FileSystem;

namespace DotNetNuke.Security.Permissions
{
    public class PermissionInfo
    {
        public int PermissionID { get; set; } = -1;
        public string PermissionCode { get; set; }
        public string PermissionKey { get; set; }
        public int ModuleDefID { get; set; } = -1;

        internal void CopyFrom(PermissionInfo permission)
        {
            PermissionID = permission.PermissionID;
            PermissionCode = permission.PermissionCode;
            PermissionKey = permission.PermissionKey;
            ModuleDefID = permission.ModuleDefID;
        }
    }

    /// <summary>A permission given to (or denied a) role or user.</summary>
    public abstract class PermissionInfoBase : PermissionInfo
    {
        public bool AllowAccess { get; set; }
        public int RoleID { get; set; } = -4;
        public string RoleName { get; set; }
        public int UserID { get; set; } = -1;
    }

    public class TabPermissionInfo : PermissionInfoBase
    {
        public TabPermissionInfo() { }
        public TabPermissionInfo(PermissionInfo permission) { CopyFrom(permission); }
        public int TabID { get; set; } = -1;
    }

    public class ModulePermissionInfo : PermissionInfoBase
    {
        public ModulePermissionInfo() { }
        public ModulePermissionInfo(PermissionInfo permission) { CopyFrom(permission); }
        public int ModuleID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
    }

    public class DesktopModulePermissionInfo : PermissionInfoBase
    {
        public DesktopModulePermissionInfo() { }
        public DesktopModulePermissionInfo(PermissionInfo permission) { CopyFrom(permission); }
        public int DesktopModulePermissionID { get; set; } = -1;
        public int PortalDesktopModuleID { get; set; } = -1;
    }

    public class FolderPermissionInfo : PermissionInfoBase
    {
        public FolderPermissionInfo() { }
        public FolderPermissionInfo(PermissionInfo permission) { CopyFrom(permission); }
        public int FolderID { get; set; } = -1;
    }

    public class PermissionCollection<T> : List<T> where T : PermissionInfoBase
    {
        public PermissionCollection() { }
        public PermissionCollection(IEnumerable<T> permissions) : base(permissions) { }

        /// <summary>Adds the permission; with checkForDuplicates, not when one for the same permission, role and user is there.</summary>
        public int Add(T permission, bool checkForDuplicates)
        {
            if (checkForDuplicates && this.Any(p => p.PermissionID == permission.PermissionID && p.RoleID == permission.RoleID && p.UserID == permission.UserID))
                return IndexOf(this.First(p => p.PermissionID == permission.PermissionID && p.RoleID == permission.RoleID && p.UserID == permission.UserID));
            Add(permission);
            return Count - 1;
        }
    }

    public class TabPermissionCollection : PermissionCollection<TabPermissionInfo>
    {
        public TabPermissionCollection() { }
        public TabPermissionCollection(IEnumerable<TabPermissionInfo> permissions) : base(permissions) { }
    }

    public class ModulePermissionCollection : PermissionCollection<ModulePermissionInfo>
    {
        public ModulePermissionCollection() { }
        public ModulePermissionCollection(IEnumerable<ModulePermissionInfo> permissions) : base(permissions) { }
    }

    public class DesktopModulePermissionCollection : PermissionCollection<DesktopModulePermissionInfo>
    {
        public DesktopModulePermissionCollection() { }
        public DesktopModulePermissionCollection(IEnumerable<DesktopModulePermissionInfo> permissions) : base(permissions) { }
    }

    /// <summary>
    /// The rules every permission check follows: super users and the portal's administrators pass; otherwise a
    /// denial of any of the keys for the user (or one of its roles) fails, and a grant passes.
    /// </summary>
    internal static class PermissionCheck
    {
        public static bool IsAdmin(UserInfo user, int portalId)
        {
            var portal = PortalController.Instance.GetPortal(portalId) ?? PortalController.Instance.GetPortal(PortalSettings.Current?.PortalId ?? -1);
            return user.IsSuperUser || (portal != null && user.IsInRole(portal.AdministratorRoleName));
        }

        public static bool Has(IEnumerable<PermissionInfoBase> permissions, string permissionKeys, int portalId)
        {
            var user = UserController.Instance.GetCurrentUserInfo();
            if (IsAdmin(user, portalId))
                return true;
            var keys = (permissionKeys ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim());
            var matching = (permissions ?? Enumerable.Empty<PermissionInfoBase>())
                .Where(p => keys.Contains(p.PermissionKey, StringComparer.OrdinalIgnoreCase) && Applies(p, user, portalId)).ToList();
            return matching.Any(p => p.AllowAccess) && !matching.Any(p => !p.AllowAccess);
        }

        private static bool Applies(PermissionInfoBase permission, UserInfo user, int portalId)
        {
            if (permission.UserID != -1)
                return permission.UserID == user.UserID;
            var roleName = permission.RoleName
                ?? RoleController.Instance.GetRoleById(portalId, permission.RoleID)?.RoleName
                ?? RoleController.Instance.GetRoleById(-1, permission.RoleID)?.RoleName;
            return roleName != null && user.IsInRole(roleName);
        }
    }

    public class PermissionController
    {
        public ArrayList GetPermissionByCodeAndKey(string permissionCode, string permissionKey) =>
            new ArrayList(InMemorySite.Permissions.ToList().Where(p =>
                string.Equals(p.PermissionCode, permissionCode, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(p.PermissionKey, permissionKey, StringComparison.OrdinalIgnoreCase)).ToList());

        public ArrayList GetPermissionsByModuleDefID(int moduleDefID) =>
            new ArrayList(InMemorySite.Permissions.ToList().Where(p => p.ModuleDefID == moduleDefID).ToList());

        public static ArrayList GetPermissionsByFolder() => ByCode("SYSTEM_FOLDER");

        public static ArrayList GetPermissionsByTab() => ByCode("SYSTEM_TAB");

        private static ArrayList ByCode(string code) =>
            new ArrayList(InMemorySite.Permissions.ToList().Where(p => p.PermissionCode == code).ToList());
    }

    public class FolderPermissionCollection : PermissionCollection<FolderPermissionInfo>
    {
        public FolderPermissionCollection() { }
        public FolderPermissionCollection(IEnumerable<FolderPermissionInfo> permissions) : base(permissions) { }
    }

    public class FolderPermissionController
    {
        public static bool HasFolderPermission(FolderPermissionCollection objFolderPermissions, string PermissionKey) =>
            PermissionCheck.Has(objFolderPermissions, PermissionKey, PortalSettings.Current?.PortalId ?? -1);

        /// <summary>Stores the folder's permissions as the stored folder's permissions.</summary>
        public static void SaveFolderPermissions(IFolderInfo folder)
        {
            // The permissions are kept only on the in-memory folder record in this stub. DNN
            // writes them to its database.
            foreach (var permission in folder.FolderPermissions)
                permission.FolderID = folder.FolderID;
            if (FolderManager.Instance.GetFolder(folder.FolderID) is FolderInfo stored && !ReferenceEquals(stored, folder))
                stored.FolderPermissions = new FolderPermissionCollection(folder.FolderPermissions);
        }
    }

    public class TabPermissionController
    {
        public static bool CanViewPage(TabInfo tab) => tab != null && PermissionCheck.Has(tab.TabPermissions, "VIEW,EDIT", tab.PortalID);

        public static bool CanManagePage(TabInfo tab) => tab != null && PermissionCheck.Has(tab.TabPermissions, "EDIT", tab.PortalID);

        public static bool HasTabPermission(TabPermissionCollection tabPermissions, string permissionKey) =>
            PermissionCheck.Has(tabPermissions, permissionKey, PortalSettings.Current?.PortalId ?? -1);

        public static TabPermissionCollection GetTabPermissions(int tabId, int portalId) =>
            new TabPermissionCollection(new TabController().GetTab(tabId, portalId, false)?.TabPermissions ?? new TabPermissionCollection());

        /// <summary>Stores the tab's permissions as the stored tab's permissions.</summary>
        public static void SaveTabPermissions(TabInfo tab)
        {
            foreach (var permission in tab.TabPermissions)
                permission.TabID = tab.TabID;
            // The stored tab is an in-memory record in this stub. DNN writes the tab's permissions
            // to its database instead.
            var stored = new TabController().GetTab(tab.TabID, tab.PortalID, false);
            if (stored != null)
                stored.TabPermissions = new TabPermissionCollection(tab.TabPermissions);
        }
    }

    public class ModulePermissionController
    {
        public static bool CanViewModule(ModuleInfo module) => PermissionCheck.Has(module.ModulePermissions, "VIEW,EDIT", module.PortalID);

        public static bool CanManageModule(ModuleInfo module) => PermissionCheck.Has(module.ModulePermissions, "EDIT", module.PortalID);

        public static bool CanAdminModule(ModuleInfo module) => PermissionCheck.IsAdmin(UserController.Instance.GetCurrentUserInfo(), module.PortalID);

        public static bool HasModuleAccess(SecurityAccessLevel accessLevel, string permissionKey, ModuleInfo moduleConfiguration)
        {
            switch (accessLevel)
            {
                case SecurityAccessLevel.Anonymous: return true;
                case SecurityAccessLevel.View: return CanViewModule(moduleConfiguration);
                case SecurityAccessLevel.Edit:
                    return PermissionCheck.Has(moduleConfiguration.ModulePermissions, string.IsNullOrEmpty(permissionKey) ? "EDIT" : permissionKey, moduleConfiguration.PortalID);
                case SecurityAccessLevel.Admin: return CanAdminModule(moduleConfiguration);
                case SecurityAccessLevel.Host: return UserController.Instance.GetCurrentUserInfo().IsSuperUser;
                default: return false;
            }
        }

        public static ModulePermissionCollection GetModulePermissions(int moduleId, int tabId) =>
            new ModulePermissionCollection(new ModuleController().GetModule(moduleId, tabId, false)?.ModulePermissions ?? new ModulePermissionCollection());

        /// <summary>Stores the module's permissions on every placement of the module.</summary>
        public static void SaveModulePermissions(ModuleInfo module)
        {
            foreach (var permission in module.ModulePermissions)
            {
                permission.ModuleID = module.ModuleID;
                permission.PortalID = module.PortalID;
            }
            // Each placement's permissions are replaced only in memory here. DNN saves module
            // permissions to its database.
            foreach (var placement in new ModuleController().GetTabModulesByModule(module.ModuleID))
                placement.ModulePermissions = new ModulePermissionCollection(module.ModulePermissions);
        }
    }

    public class DesktopModulePermissionController
    {
        public static int AddDesktopModulePermission(DesktopModulePermissionInfo desktopModulePermission)
        {
            lock (InMemorySite.Sync)
            {
                // The ID comes from the in-memory site's counter. DNN takes the one its database
                // assigns when the row is inserted.
                desktopModulePermission.DesktopModulePermissionID = InMemorySite.NextId();
                InMemorySite.DesktopModulePermissions.Add(desktopModulePermission);
                return desktopModulePermission.DesktopModulePermissionID;
            }
        }

        public static void DeleteDesktopModulePermission(int desktopModulePermissionID) =>
            Remove(p => p.DesktopModulePermissionID == desktopModulePermissionID);

        public static void DeleteDesktopModulePermissionsByPortalDesktopModuleID(int portalDesktopModuleID) =>
            Remove(p => p.PortalDesktopModuleID == portalDesktopModuleID);

        public static void DeleteDesktopModulePermissionsByUserID(UserInfo objUser) => Remove(p => p.UserID == objUser.UserID);

        public static DesktopModulePermissionInfo GetDesktopModulePermission(int desktopModulePermissionID) =>
            InMemorySite.DesktopModulePermissions.ToList().FirstOrDefault(p => p.DesktopModulePermissionID == desktopModulePermissionID);

        public static DesktopModulePermissionCollection GetDesktopModulePermissions(int portalDesktopModuleID) =>
            new DesktopModulePermissionCollection(InMemorySite.DesktopModulePermissions.ToList().Where(p => p.PortalDesktopModuleID == portalDesktopModuleID));

        public static bool HasDesktopModulePermission(DesktopModulePermissionCollection objDesktopModulePermissions, string permissionKey) =>
            PermissionCheck.Has(objDesktopModulePermissions, permissionKey, PortalSettings.Current?.PortalId ?? -1);

        public static void UpdateDesktopModulePermission(DesktopModulePermissionInfo objDesktopModulePermission)
        {
            lock (InMemorySite.Sync)
            {
                var index = InMemorySite.DesktopModulePermissions.FindIndex(p => p.DesktopModulePermissionID == objDesktopModulePermission.DesktopModulePermissionID);
                if (index >= 0)
                    InMemorySite.DesktopModulePermissions[index] = objDesktopModulePermission;
            }
        }

        private static void Remove(Predicate<DesktopModulePermissionInfo> match)
        {
            lock (InMemorySite.Sync)
                InMemorySite.DesktopModulePermissions.RemoveAll(match);
        }
    }
}
