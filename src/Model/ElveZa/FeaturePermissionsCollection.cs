/*
 * Holds a tree of permission grants: each node maps permission names to roles and keeps named
 * child nodes of the same kind. A check passes if the user has a listed role for that permission
 * at this node or in any descendant. The portal overload also lets administrators through. A
 * shared Empty instance stands in for missing children.
 */
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace SelteRo.Common2.Model.ElveZa
{
    public class FeaturePermissionsCollection
    {
        private FeaturesCollection subfeatures;
        private RolePermissionsCollection rolePermissions;

        /// <summary>
        /// Compares by reference with the shared Empty instance, so a separately built collection
        /// with no entries still reports false.
        /// </summary>
        public bool IsEmpty { get => this == Empty; }

        public FeaturePermissionsCollection(FeaturesCollection subfeatures, RolePermissionsCollection rolePermissions)
        {
            this.subfeatures = new FeaturesCollection(subfeatures);
            this.rolePermissions = new RolePermissionsCollection(rolePermissions);
        }

        public FeaturePermissionsCollection(RolePermissionsCollection rolePermissions) : this(new FeaturesCollection(), rolePermissions)
        {}

        public FeaturePermissionsCollection(FeaturesCollection subfeatures) : this(subfeatures, new RolePermissionsCollection()) { }

        private FeaturePermissionsCollection() {
            subfeatures = new FeaturesCollection();
            rolePermissions = new RolePermissionsCollection();
        }

        public FeaturePermissionsCollection GetSubFeature(string subfeatureName)
        {
            if (subfeatures.TryGetValue(subfeatureName, out var subFeature))
                return subFeature;

            return Empty;
        }

        public bool IsUserAllowed(UserInfo userInfo, string permission)
        {
            if (rolePermissions.TryGetValue(permission, out var roles))
                if (roles.Any(r => userInfo.IsInRole(r)))
                    return true;

            // Reached only when this node's roles do not grant the permission; any subfeature
            // granting it, searched recursively, allows it here.
            return subfeatures.Any(sf => sf.Value.IsUserAllowed(userInfo, permission));
        }

        public bool IsUserAllowed(PortalSettings portalSettings, UserInfo userInfo, string permission)
        {
            // The administrator role short-circuits before the tree is searched.
            return userInfo.IsInRole(portalSettings.AdministratorRoleName) || IsUserAllowed(userInfo, permission);
        }

        internal FeaturePermissionsCollection Clone()
        {
            // Returning the shared instance keeps IsEmpty true for clones of Empty.
            if (IsEmpty)
                return this;

            return new FeaturePermissionsCollection(subfeatures, rolePermissions);
        }

        /// <summary>
        /// Built with the private constructor; it is the only instance IsEmpty recognizes.
        /// </summary>
        private static FeaturePermissionsCollection _empty = new FeaturePermissionsCollection();
        public static FeaturePermissionsCollection Empty { get => _empty; }
    }
}
