/*
 * Reads DNN permission definitions: by code and key or by module definition ID as untyped
 * ArrayLists, and tab permissions as a typed PermissionInfo sequence.
 */
using System.Collections.Generic;
using System.Collections;
using DotNetNuke.Security.Permissions;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IPermissionService
    {
        ArrayList GetPermissionByCodeAndKey(string permissionCode, string permissionKey);
        ArrayList GetPermissionsByModuleDefID(int moduleDefId);
        IEnumerable<PermissionInfo> GetPermissionsByTab();
    }
}
