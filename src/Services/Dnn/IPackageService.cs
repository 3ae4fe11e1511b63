/*
 * Extends DNN's IPackageController with lookups of one PackageInfo by friendly name, optionally
 * scoped to a portal, or by app code, plus a filtered package list.
 */
using System.Collections.Generic;
using DotNetNuke.Services.Installer.Packages;

namespace SelteRo.Common2.Services.Dnn
{
    public interface IPackageService : IPackageController
    {
        PackageInfo GetPackageByFriendlyName(string friendlyName);

        PackageInfo GetPackageByFriendlyName(int portalId, string friendlyName);
        PackageInfo GetPackageByAppCode(string appCode);
        
        IList<PackageInfo> GetSelteRoPackages();
    }
}
