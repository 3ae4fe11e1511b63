using SelteRo.Common.Licensing.v3;
using PlantAnApp.Licensing.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRo.Common2.Services.Licensing.v1
{
    /// <summary>
    /// ILicensingService over the v3 licence store: status, features and activations are the
    /// store's answers.
    /// </summary>
    public class RegCoreV3LicensingAdapter : ILicensingService
    {
        /// <summary>
        /// Throws when the store refuses a licence; licences before it stay activated.
        /// </summary>
        public void AddActivations(IEnumerable<LicenseInfo> newLicenses)
        {
            if (newLicenses is null)
            {
                throw new ArgumentNullException(nameof(newLicenses));
            }

            foreach (var license in newLicenses)
            {
                var result = LicenseStore.Activate(license);
                if (!result.Success)
                {
                    throw new InvalidOperationException(result.Message);
                }
            }
        }

        public LicenseStatus GetLicenseStatus(SelteRo.Common.IAppInfo appInfo)
        {
            return LicenseStore.GetStatus(appInfo);
        }

        /// <summary>
        /// Never null: callers filter the list directly.
        /// </summary>
        public List<Feature> GetLicenseFeatures()
        {
            return LicenseStore.GetFeatures().ToList();
        }
    }
}
