/*
 * Extends DNN's IRoleController with role lookup by an identifier string, parsing a list string
 * into roles, role group queries and creation, and user-role removal.
 */
using System.Collections.Generic;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IRoleService : IRoleController
    {
        RoleInfo GetRole(int portalId, string identifier);
        IEnumerable<RoleInfo> RolesFromList(string list, int portalId);
        IEnumerable<RoleGroupInfo> GetRoleGroups(int portalID);
        RoleGroupInfo GetRoleGroup(int portalId, string groupName);
        void AddRoleGroup(RoleGroupInfo roleGroupInfo);
        /// <summary>
        /// Try pattern: the bool tells whether the identifier resolved, so check it before using
        /// roleId.
        /// </summary>
        bool TryGetRoleId(int portalId, string identifier, out int roleId);

        bool DeleteUserRole(UserInfo objUser, RoleInfo role, IPortalSettings portalSettings, bool notifyUser);

        string GetDnnCacheKey(int portalId);
    }
}
