/*
 * Authorizes a DNN Web API call when the current user is in the current portal's administrator
 * role, and otherwise defers to a wrapped DnnAuthorizeAttribute whose AuthTypes, DenyRoles and
 * StaticRoles settings are exposed as pass-through properties.
 */
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using DotNetNuke.Web.Api;

namespace SelteRo.Common2.Api.WebApi
{
    public class PortalAdministratorOrDnnAuthorizeAttribute : AuthorizeAttributeBase, IOverrideDefaultAuthLevel
    {
        /// <summary>
        /// Created in the constructor because attribute named arguments are assigned after
        /// construction, and the property setters write straight into this instance.
        /// </summary>
        private DnnAuthorizeAttribute rolesAuth;
        public string AuthTypes { get { return rolesAuth.AuthTypes; } set { rolesAuth.AuthTypes = value; } }
        public string DenyRoles { get { return rolesAuth.DenyRoles; } set { rolesAuth.DenyRoles = value; } }
        public string StaticRoles { get { return rolesAuth.StaticRoles; } set { rolesAuth.StaticRoles = value; } }

        public PortalAdministratorOrDnnAuthorizeAttribute()
        {
            rolesAuth = new DnnAuthorizeAttribute();
        }

        public override bool IsAuthorized(AuthFilterContext context)
        {
            var portalSettings = ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentSettings();
            // The administrator check runs first and short-circuits, so DenyRoles and StaticRoles
            // never apply to portal administrators.
            return ServiceLocator<IUserController, UserController>.Instance.GetCurrentUserInfo().IsInRole(portalSettings.AdministratorRoleName) ||
                rolesAuth.IsAuthorized(context);
        }
    }
}
