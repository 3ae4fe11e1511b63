/*
 * Records new license activations, reports the license status of a given app, and lists licensed
 * features.
 */
using SelteRo.Common.Licensing.v3;
using PlantAnApp.Licensing.Model;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Licensing.v1
{
    public interface ILicensingService
    {
        void AddActivations(IEnumerable<LicenseInfo> newLicenses);
        LicenseStatus GetLicenseStatus(SelteRo.Common.IAppInfo appInfo);
        List<Feature> GetLicenseFeatures();
    }
}
