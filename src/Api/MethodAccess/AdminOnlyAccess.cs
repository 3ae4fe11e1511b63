/*
 * Grants API method access only when both a user and portal settings are given and the user
 * belongs to that portal's administrator role.
 */
namespace SelteRo.Common2.Api.MethodAccess
{
    using DotNetNuke.Abstractions.Portals;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Entities.Users;

    internal class AdminOnlyAccess : IApiMethodAccess
    {
        public virtual bool HasAccess(IPortalSettings portal, UserInfo user, TabInfo tabInfo, ModuleInfo moduleInfo)
        {
            return user != null && portal != null && user.IsInRole(portal.AdministratorRoleName);
        }
    }
}
