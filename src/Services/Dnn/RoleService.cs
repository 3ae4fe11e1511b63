/*
 * Resolves DNN roles from identifiers that may be numeric ids or names, using DNN's role
 * controller obtained through ServiceLocator. It also wraps DNN's static role group and user-role
 * calls. When a name lookup fails, TryGetRoleId falls back to special role names and ids read from
 * the injected globals service. RolesFromList turns delimited text into a set of roles keyed by
 * id, so repeated entries collapse into one. GetDnnCacheKey builds a per-portal roles cache key
 * through the same globals service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Security.Roles;
using PlantAnApp.Lib.Helpers.Types.Extensions;

namespace SelteRo.Common2.Services.Dnn
{
    public class RoleService : RoleController, IRoleService
    {
        private readonly IGlobalsService _globalsService;

        public RoleService(IGlobalsService globalsService)
        {
            _globalsService = globalsService;
        }

        public RoleInfo GetRole(int portalId, string identifier)
        {
            var roleId = 0;
            // A numeric identifier is matched by RoleID against the portal's roles combined with
            // those of portal -1; anything else is looked up by name in the given portal only. For
            // example, "5" searches both lists for RoleID 5, while "Editors" uses GetRoleByName.
            if (int.TryParse(identifier, out roleId))
            {
                return ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(portalId)
                    .Union(ServiceLocator<IRoleController, RoleController>.Instance.GetRoles(-1))
                    .FirstOrDefault(r => r.RoleID == roleId);
            }
            return ServiceLocator<IRoleController, RoleController>.Instance.GetRoleByName(portalId, identifier);
        }

        public IEnumerable<RoleInfo> RolesFromList(string list, int portalId)
        {
            // Keyed by role id, so a role listed twice, or once by id and once by name, appears
            // only once; a later entry overwrites an earlier one.
            var roles = new Dictionary<int, RoleInfo>();
            // Splits on newline, semicolon or comma and drops empty entries; for example, "1;
            // Editors,\n-1" yields three entries.
            foreach (var entry in list.SplitAndTrim(new[] { '\n', ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // These two pseudo-roles are built here rather than looked up, and they match
                // either the numeric id or the name, ignoring case.
                if (entry == "-1" || entry.Equals("All Users", StringComparison.OrdinalIgnoreCase))
                {
                    roles[-1] = new RoleInfo { RoleName = "All Users", RoleID = -1 };
                    continue;
                }
                if (entry == "-3" || entry.Equals("Unauthenticated Users", StringComparison.OrdinalIgnoreCase))
                {
                    roles[-3] = new RoleInfo { RoleName = "Unauthenticated Users", RoleID = -3 };
                    continue;
                }

                var roleId = 0;
                if (int.TryParse(entry, out roleId))
                {
                    var role = ServiceLocator<IRoleController, RoleController>.Instance.GetRoleById(portalId, roleId);
                    // Ids or names that resolve to no role are skipped without error.
                    if (role != null)
                    {
                        roles[role.RoleID] = role;
                    }
                } else
                {
                    var role = ServiceLocator<IRoleController, RoleController>.Instance.GetRoleByName(portalId, entry);
                    if (role != null)
                    {
                        roles[role.RoleID] = role;
                    }
                }
            }
            return roles.Values;
        }

        public bool TryGetRoleId(int portalId, string identifier, out int roleId)
        {
            // Any numeric string succeeds without checking that the role exists, so "999" returns
            // true with 999.
            if (int.TryParse(identifier, out roleId))
            {
                return true;
            }

            var role = ServiceLocator<IRoleController, RoleController>.Instance.GetRoleByName(portalId, identifier);
            if (role != null)
            {
                roleId = role.RoleID;
                return true;
            }
            // The special names are tried only after the name lookup fails, and they are compared
            // case-sensitively.
            if (identifier.Equals(_globalsService.glbRoleAllUsersName))
            {
                roleId = int.Parse(_globalsService.glbRoleIdAllUsers);
                return true;
            }
            if (identifier.Equals(_globalsService.glbRoleSuperUserName))
            {
                roleId = int.Parse(_globalsService.glbRoleIdSuperUser);
                return true;
            }
            if (identifier.Equals(_globalsService.glbRoleUnauthUserName))
            {
                roleId = int.Parse(_globalsService.glbRoleIdUnauthUser);
                return true;
            }

            // When nothing matches, roleId is set to the globals "nothing" id and the method
            // returns false.
            roleId = int.Parse(_globalsService.glbRoleIdNothing);
            return false;
        }

        public IEnumerable<RoleGroupInfo> GetRoleGroups(int portalID)
        {
            return RoleController.GetRoleGroups(portalID).Cast<RoleGroupInfo>();
        }

        public RoleGroupInfo GetRoleGroup(int portalId, string groupName)
        {
            return RoleController.GetRoleGroupByName(portalId, groupName);
        }

        public void AddRoleGroup(RoleGroupInfo groupInfo)
        {
            // The id assigned by DNN is written back onto the passed group object.
            groupInfo.RoleGroupID = RoleController.AddRoleGroup(groupInfo);
        }

        public bool DeleteUserRole(UserInfo objUser, RoleInfo role, DotNetNuke.Abstractions.Portals.IPortalSettings portalSettings, bool notifyUser)
        {
            // The settings are cast with "as", so an IPortalSettings that is not a PortalSettings
            // reaches DNN as null.
            return RoleController.DeleteUserRole(objUser, role, portalSettings as PortalSettings, notifyUser);
        }
        public string GetDnnCacheKey(int portalId)
        {
            return _globalsService.GetDnnCacheKey(string.Format("Roles:{0}", portalId));
        }
    }
}
