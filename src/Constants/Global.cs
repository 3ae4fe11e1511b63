/*
 * Shared constants: logger category names, two DNN version thresholds, the superuser role name, a
 * remote service URL, keys for named HTTP services, and a builder for performance-counter logger
 * names.
 */
using DotNetNuke.Instrumentation;
using System;

namespace SelteRo.Common2.Constants
{
    public class Global
    {
        public const string Common2LoggerCategory = "SelteRo.Common2";

        /// <summary>
        /// Version compares field by field, so 9.9.1 ranks above both 9.9 and 9.9.0.
        /// </summary>
        public static readonly Version Dnn991 = new Version(9, 9, 1);
        public static readonly Version Dnn9110 = new Version(9, 11, 0);
        public static string PlantAnAppLicenseCode = "paa";

        public const string SystemUpdatesLogger = "SystemUpdatesLogs";
        public const string SuperUserRoleName = "Superuser";
        public const string PackageFriendlyNamesByAppCodeRequestUrl = "https://services.example/api/GetPackageFriendlyNamesByAppCode";

        public const string DnnProxyHttpService = "DnnProxyHttpService";
        public const string AutomaticDecompressionHttpService = "AutomaticDecompressionHttpService";

        /// <summary>
        /// Example: "Db" gives "SelteRo.PerfCounters.Db".
        /// </summary>
        public static string GetPerfCounterLoggerName(string nameSuffix) => $"SelteRo.PerfCounters.{nameSuffix}";
    }
}
