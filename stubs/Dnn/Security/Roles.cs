// Stand-in for DNN's roles and role groups, and the users' role memberships, held by the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;

namespace DotNetNuke.Security
{
    public enum SecurityAccessLevel { Anonymous = -1, View = 0, Edit = 1, Admin = 2, Host = 3 }
}

namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int RoleID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string RoleName { get; set; }
    }

    public class RoleGroupInfo
    {
        public int RoleGroupID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string RoleGroupName { get; set; }
    }

    public interface IRoleController
    {
        int AddRole(RoleInfo role);
        IList<RoleInfo> GetRoles(int portalId);
        RoleInfo GetRoleById(int portalId, int roleId);
        RoleInfo GetRoleByName(int portalId, string roleName);
    }

    public class RoleController : ServiceLocator<IRoleController, RoleController>, IRoleController
    {
        /// <summary>Adds a role to its portal; -1 when the portal has a role of that name.</summary>
        public int AddRole(RoleInfo role)
        {
            lock (InMemorySite.Sync)
            {
                if (GetRoleByName(role.PortalID, role.RoleName) != null)
                    return -1;
                role.RoleID = InMemorySite.NextId();
                InMemorySite.Roles.Add(role);
                return role.RoleID;
            }
        }

        /// <summary>The portal's roles; portal -1 holds the built-in ones (All Users, Superusers, Unauthenticated Users, None).</summary>
        public IList<RoleInfo> GetRoles(int portalId) => InMemorySite.Roles.ToList().Where(r => r.PortalID == portalId).ToList();

        public RoleInfo GetRoleById(int portalId, int roleId) => GetRoles(portalId).FirstOrDefault(r => r.RoleID == roleId);

        public RoleInfo GetRoleByName(int portalId, string roleName) =>
            GetRoles(portalId).FirstOrDefault(r => string.Equals(r.RoleName, roleName, StringComparison.OrdinalIgnoreCase));

        public static ArrayList GetRoleGroups(int portalID) => new ArrayList(InMemorySite.RoleGroups.ToList().Where(g => g.PortalID == portalID).ToList());

        public static RoleGroupInfo GetRoleGroupByName(int portalId, string roleGroupName) =>
            GetRoleGroups(portalId).Cast<RoleGroupInfo>().FirstOrDefault(g => string.Equals(g.RoleGroupName, roleGroupName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Adds a role group; -1 when the portal has a group of that name.</summary>
        public static int AddRoleGroup(RoleGroupInfo objRoleGroupInfo)
        {
            lock (InMemorySite.Sync)
            {
                if (GetRoleGroupByName(objRoleGroupInfo.PortalID, objRoleGroupInfo.RoleGroupName) != null)
                    return -1;
                objRoleGroupInfo.RoleGroupID = InMemorySite.NextId();
                InMemorySite.RoleGroups.Add(objRoleGroupInfo);
                return objRoleGroupInfo.RoleGroupID;
            }
        }

        /// <summary>Takes the role from the user; the portal's administrator keeps the administrators role.</summary>
        public static bool DeleteUserRole(UserInfo objUser, RoleInfo role, PortalSettings portalSettings, bool notifyUser)
        {
            // notifyUser is ignored in this stub, so no message about the removed role goes out;
            // DNN notifies the user of the removal when notifyUser is true.
            if (portalSettings != null && role.RoleID == portalSettings.AdministratorRoleId && objUser.UserID == portalSettings.AdministratorId)
                return false;
            var stored = UserController.GetUserById(-1, objUser.UserID) ?? objUser;
            var kept = stored.Roles.Where(r => !string.Equals(r, role.RoleName, StringComparison.OrdinalIgnoreCase)).ToArray();
            var removed = kept.Length != stored.Roles.Length;
            stored.Roles = kept;
            objUser.Roles = kept;
            return removed;
        }
    }
}
