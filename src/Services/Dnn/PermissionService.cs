/*
 * Exposes DNN permission lookups through IPermissionService. Two methods hide their base versions
 * with new and forward to them. The tab permission list is cast lazily to PermissionInfo, which
 * throws during enumeration if an element is another type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    public class PermissionService : PermissionController, IPermissionService
    {
        public new ArrayList GetPermissionByCodeAndKey(string permissionCode, string permissionKey)
        {
            return base.GetPermissionByCodeAndKey(permissionCode, permissionKey);
        }

        public new ArrayList GetPermissionsByModuleDefID(int moduleDefId)
        {
            return base.GetPermissionsByModuleDefID(moduleDefId);
        }

        public IEnumerable<PermissionInfo> GetPermissionsByTab()
        {
            return PermissionController.GetPermissionsByTab().Cast<PermissionInfo>();
        }
    }
}
