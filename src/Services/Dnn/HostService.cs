/*
 * Exposes DNN host-level data: the host portal id and GUID and proxy settings read from the static
 * Host class, plus every IHostSettingsService operation forwarded unchanged to an injected
 * instance. Because the class implements IHostSettingsService itself, it can stand in wherever
 * that interface is expected while adding the Host-based members. No state is kept besides the
 * wrapped service reference.
 */
using System.Collections.Generic;
using SelteRo.Common2.Model.Dnn;
using DotNetNuke.Abstractions.Application;
using DotNetNuke.Abstractions.Settings;
using DotNetNuke.Entities.Host;
using PlantAnApp.Lib.Helpers.Types.Extensions;

namespace SelteRo.Common2.Services.Dnn
{
    public class HostService : IHostService, IHostSettingsService
    {
        /// <summary>
        /// The constructor stores this without a null check, so a null argument shows up as a
        /// NullReferenceException on the first settings call.
        /// </summary>
        private readonly IHostSettingsService hostSettingsService;
        
        /// <summary>
        /// Both values are read from Host on each access and are not cached here.
        /// </summary>
        public int HostPortalID => Host.HostPortalID;
        public string HostGuid => Host.GUID;

        /// <summary>
        /// Returns null when IsNullOrWhitespace reports the proxy server setting blank, so callers
        /// must null-check the result; otherwise all four fields are copied from Host at call time.
        /// </summary>
        public ProxySettings GetProxySettings()
        {
            if (Host.ProxyServer.IsNullOrWhitespace())
                return null;

            return new ProxySettings()
            {
                Server = Host.ProxyServer,
                Port = Host.ProxyPort,
                Username = Host.ProxyUsername,
                Password = Host.ProxyPassword
            };
        }

        public HostService(IHostSettingsService hostSettingsService)
        {
            this.hostSettingsService = hostSettingsService;
        }


        public bool GetBoolean(string key)
        {
            return hostSettingsService.GetBoolean(key);
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            return hostSettingsService.GetBoolean(key, defaultValue);
        }

        public double GetDouble(string key)
        {
            return hostSettingsService.GetDouble(key);
        }

        public double GetDouble(string key, double defaultValue)
        {
            return hostSettingsService.GetDouble(key, defaultValue);
        }

        /// <summary>
        /// The key and pass phrase are passed unchanged, and the wrapped service determines how the
        /// stored value is read.
        /// </summary>
        public string GetEncryptedString(string key, string passPhrase)
        {
            return hostSettingsService.GetEncryptedString(key, passPhrase);
        }

        public int GetInteger(string key)
        {
            return hostSettingsService.GetInteger(key);
        }

        public int GetInteger(string key, int defaultValue)
        {
            return hostSettingsService.GetInteger(key, defaultValue);
        }

        public IDictionary<string, IConfigurationSetting> GetSettings()
        {
            return hostSettingsService.GetSettings();
        }

        public IDictionary<string, string> GetSettingsDictionary()
        {
            return hostSettingsService.GetSettingsDictionary();
        }

        public string GetString(string key)
        {
            return hostSettingsService.GetString(key);
        }

        public string GetString(string key, string defaultValue)
        {
            return hostSettingsService.GetString(key, defaultValue);
        }

        /// <summary>
        /// The flag is forwarded as-is with no interpretation here.
        /// </summary>
        public void IncrementCrmVersion(bool includeOverridingPortals)
        {
            hostSettingsService.IncrementCrmVersion(includeOverridingPortals);
        }

        public void Update(IConfigurationSetting config)
        {
            hostSettingsService.Update(config);
        }

        /// <summary>
        /// The clearCache overloads differ from their shorter siblings only in passing the flag on
        /// to the wrapped service.
        /// </summary>
        public void Update(IConfigurationSetting config, bool clearCache)
        {
            hostSettingsService.Update(config, clearCache);
        }

        public void Update(IDictionary<string, string> settings)
        {
            hostSettingsService.Update(settings);
        }

        public void Update(string key, string value)
        {
            hostSettingsService.Update(key, value);
        }

        public void Update(string key, string value, bool clearCache)
        {
            hostSettingsService.Update(key, value, clearCache);
        }

        public void UpdateEncryptedString(string key, string value, string passPhrase)
        {
            hostSettingsService.UpdateEncryptedString(key, value, passPhrase);
        }
    }
}
