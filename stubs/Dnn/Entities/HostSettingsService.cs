// Stand-in for DNN's host settings service: the host's settings kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DotNetNuke.Abstractions.Application;
using DotNetNuke.Abstractions.Settings;
using DotNetNuke.Security;

namespace DotNetNuke.Entities.Controllers
{
    public class ConfigurationSetting : IConfigurationSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class HostSettingsService : IHostSettingsService
    {
        internal static readonly ConcurrentDictionary<string, IConfigurationSetting> Settings =
            new ConcurrentDictionary<string, IConfigurationSetting>(StringComparer.OrdinalIgnoreCase);

        public bool GetBoolean(string key) => GetBoolean(key, false);
        /// <summary>
        /// An empty value counts as false here, and only an exact "Y" or any casing of "true"
        /// counts as true; DNN's host settings use the default for an empty value and accept any
        /// value that starts with Y or y.
        /// </summary>
        public bool GetBoolean(string key, bool defaultValue)
        {
            var value = GetString(key);
            return value == null ? defaultValue : value == "Y" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public double GetDouble(string key) => GetDouble(key, 0);
        public double GetDouble(string key, double defaultValue) =>
            double.TryParse(GetString(key), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : defaultValue;

        public int GetInteger(string key) => GetInteger(key, 0);
        public int GetInteger(string key, int defaultValue) => int.TryParse(GetString(key), out var i) ? i : defaultValue;

        public string GetString(string key) => GetString(key, null);
        public string GetString(string key, string defaultValue) => Settings.TryGetValue(key, out var s) ? s.Value : defaultValue;

        public string GetEncryptedString(string key, string passPhrase)
        {
            var value = GetString(key);
            return string.IsNullOrEmpty(value) ? value : FIPSCompliant.DecryptAES(value, passPhrase, Host.Host.GUID);
        }

        public IDictionary<string, IConfigurationSetting> GetSettings() => new Dictionary<string, IConfigurationSetting>(Settings, StringComparer.OrdinalIgnoreCase);
        public IDictionary<string, string> GetSettingsDictionary() => Settings.ToDictionary(s => s.Key, s => s.Value.Value, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// includeOverridingPortals is ignored, so the portals' own CrmVersion settings are left
        /// alone.
        /// </summary>
        public void IncrementCrmVersion(bool includeOverridingPortals) => Update("CrmVersion", (GetInteger("CrmVersion", 1) + 1).ToString());

        public void Update(IConfigurationSetting config) => Settings[config.Key] = config;
        public void Update(IConfigurationSetting config, bool clearCache) => Update(config);
        public void Update(IDictionary<string, string> settings)
        {
            foreach (var s in settings) Update(s.Key, s.Value);
        }
        public void Update(string key, string value) => Update(new ConfigurationSetting { Key = key, Value = value });
        public void Update(string key, string value, bool clearCache) => Update(key, value);
        public void UpdateEncryptedString(string key, string value, string passPhrase) =>
            Update(new ConfigurationSetting { Key = key, Value = FIPSCompliant.EncryptAES(value, passPhrase, Host.Host.GUID) });
    }
}
