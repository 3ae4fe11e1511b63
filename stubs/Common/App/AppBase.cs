// Stand-in for the maker's app registry (SelteRo.Common.App.AppBase): finds the loaded apps by their code.
using System;
using System.Linq;
using System.Reflection;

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
