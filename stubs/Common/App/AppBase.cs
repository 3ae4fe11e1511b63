// Stand-in for the maker's app registry (SelteRo.Common.App.AppBase): finds the loaded apps by their code.
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using DotNetNuke.Framework;
using DotNetNuke.Services.Installer.Packages;

namespace SelteRo.Common.App
{
    /// <summary>
    /// An app is a loaded class implementing IApp with a public static Instance property.
    /// </summary>
    public static class AppBase
    {
        public static Type GetAppType(string appCode)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(SafeGetTypes)
                .FirstOrDefault(t => typeof(IApp).IsAssignableFrom(t) && !t.IsAbstract
                                     && string.Equals(GetInstance(t)?.AppInfo?.Code, appCode, StringComparison.OrdinalIgnoreCase));
        }

        public static IApp GetByProductCode(string productCode)
        {
            var type = GetAppType(productCode);
            return type == null ? null : GetInstance(type);
        }

        /// <summary>The installed package of the app with this code (its package is named as the app), or null.</summary>
        public static PackageInfo GetPackageByAppCode(int portalId, string appCode)
        {
            var app = GetByProductCode(appCode);
            return app == null ? null : ServiceLocator<IPackageController, PackageController>.Instance.GetExtensionPackage(portalId, p => IsPackageOf(p, app));
        }

        /// <summary>The installed packages of every loaded app.</summary>
        public static IEnumerable<PackageInfo> GetSelteRoPackages()
        {
            var apps = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeGetTypes)
                .Where(t => typeof(IApp).IsAssignableFrom(t) && !t.IsAbstract).Select(GetInstance).Where(a => a?.AppInfo != null).ToList();
            return ServiceLocator<IPackageController, PackageController>.Instance.GetExtensionPackages(-1, p => apps.Any(a => IsPackageOf(p, a)));
        }

        private static bool IsPackageOf(PackageInfo package, IApp app) =>
            string.Equals(package.Name, app.AppInfo.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(package.FriendlyName, app.AppInfo.Name, StringComparison.OrdinalIgnoreCase);

        private static IApp GetInstance(Type appType)
        {
            return appType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null, null) as IApp;
        }

        private static Type[] SafeGetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null).ToArray();
            }
        }
    }
}
