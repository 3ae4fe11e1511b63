/*
 * Finds installed extension packages by friendly name or by app code, and lists the packages
 * matched by the app code map or by fixed name prefixes. A map from app code to friendly name is
 * downloaded from a remote service the first time it is needed and held per instance, with
 * case-insensitive keys. Lookups by app code try that map first and then fall back to AppBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRo.Common2.Services.Threading;
using DotNetNuke.Common.Extensions;
using DotNetNuke.Framework;
using DotNetNuke.Services.FileSystem;
using DotNetNuke.Services.Installer.Packages;
using SelteRo.Common2.Services.Serialization;
using PlantAnApp.Lib.Helpers.Security;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Dnn
{
    public class PackageService : PackageController, IPackageService
    {
        private readonly IHttpService httpService;
        private readonly IJsonService jsonService;
        private readonly ILogger logger;
        /// <summary>
        /// An empty map means not loaded yet. InitPackageDictionary fetches only while the map has
        /// no entries, so a failed or empty download is retried on the next call.
        /// </summary>
        private Dictionary<string, string> packageFriendlyNamesByAppCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public PackageService(IHttpService httpService, IJsonService jsonService, ILogger logger)
        {
            this.httpService = httpService;
            this.jsonService = jsonService;
            this.logger = logger;
        }

        public PackageInfo GetPackageByFriendlyName(string friendlyName)
        {
            return GetPackageByFriendlyName(-1, friendlyName);
        }

        public PackageInfo GetPackageByFriendlyName(int portalId, string friendlyName)
        {
            // Friendly names are compared with ordinal, case-sensitive string.Equals, unlike the
            // case-insensitive app code map.
            return ServiceLocator<IPackageController, PackageController>.Instance.GetExtensionPackage(portalId, p => string.Equals(p.FriendlyName, friendlyName));
        }

        public PackageInfo GetPackageByAppCode(string appCode)
        {
            InitPackageDictionary();

            // The app code match ignores case. A mapped name with no installed package, or an
            // unmapped code, falls through to the fallback lookup at portal -1.
            if (packageFriendlyNamesByAppCode.TryGetValue(appCode, out var friendlyName))
            {
                var package = GetPackageByFriendlyName(friendlyName);
                if (package != null)
                    return package;
            }

            return SelteRo.Common.App.AppBase.GetPackageByAppCode(-1, appCode);
        }

        public IList<PackageInfo> GetSelteRoPackages()
        {
            InitPackageDictionary();

            // Joins the fixed list with packages whose friendly name is one of the mapped names or
            // begins with one of three prefixes, all ignoring case. Distinct then removes
            // duplicates using the package type's equality.
            var byApp = SelteRo.Common.App.AppBase.GetSelteRoPackages();
            var extPackages = ServiceLocator<IPackageController, PackageController>.Instance.GetExtensionPackages(-1, 
                package => 
                        packageFriendlyNamesByAppCode.Values.Contains(package.FriendlyName, StringComparer.OrdinalIgnoreCase)
                        || package.FriendlyName.StartsWith("avt.", StringComparison.OrdinalIgnoreCase)
                        || package.FriendlyName.StartsWith("SelteRo", StringComparison.OrdinalIgnoreCase)
                        || package.FriendlyName.StartsWith("ElveZa", StringComparison.OrdinalIgnoreCase)
            );

            return byApp.Concat(extPackages).Distinct().ToList();
        }

        private void InitPackageDictionary()
        {
            if (packageFriendlyNamesByAppCode.Count != 0)
                return;

            try
            {
                var url = "https://services.vendor.example/api/GetPackageFriendlyNamesByAppCode";
                

                using(new Tls12Context())
                {
                    var response = httpService.Get(url);
                    logger?.Trace(() => $"Downloading info from url: {url}");

                    // A non-success status throws with the response body as its message, and the
                    // catch below logs it.
                    if (!response.IsSuccessStatusCode)
                        throw new Exception(httpService.ReadAsString(response));

                    var json = httpService.ReadAsString(response);
                    var result = jsonService.DeserializeObject<Dictionary<string, string>>(json);
                    packageFriendlyNamesByAppCode = new Dictionary<string, string>(result, StringComparer.OrdinalIgnoreCase);

                    logger?.Trace(() => $"Response status successful, returning deserialized response: {json}");
                }
            }
            catch (Exception ex)
            {
                // On any failure the map is reset to empty with case-insensitive keys, so only the
                // fallback lookups apply.
                packageFriendlyNamesByAppCode = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                logger?.Error("Unable to download package friendly names by code from ElveZa.", ex);
            }
        }
    }
}
