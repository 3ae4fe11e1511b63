// Stand-in for DNN's DotNetNuke.Abstractions host-settings contracts (the members src calls).
using System.Collections.Generic;

namespace DotNetNuke.Abstractions.Settings
{
    /// <summary>
    /// DNN's IConfigurationSetting also has IsSecure; this stub declares only Key and Value.
    /// </summary>
    public interface IConfigurationSetting
    {
        string Key { get; set; }
        string Value { get; set; }
    }
}

namespace DotNetNuke.Abstractions.Application
{
    using DotNetNuke.Abstractions.Settings;

    public interface IHostSettingsService
    {
        bool GetBoolean(string key);
        bool GetBoolean(string key, bool defaultValue);
        double GetDouble(string key);
        double GetDouble(string key, double defaultValue);
        string GetEncryptedString(string key, string passPhrase);
        int GetInteger(string key);
        int GetInteger(string key, int defaultValue);
        IDictionary<string, IConfigurationSetting> GetSettings();
        IDictionary<string, string> GetSettingsDictionary();
        string GetString(string key);
        string GetString(string key, string defaultValue);
        void IncrementCrmVersion(bool includeOverridingPortals);
        void Update(IConfigurationSetting config);
        void Update(IConfigurationSetting config, bool clearCache);
        void Update(IDictionary<string, string> settings);
        void Update(string key, string value);
        void Update(string key, string value, bool clearCache);
        void UpdateEncryptedString(string key, string value, string passPhrase);
    }
}
