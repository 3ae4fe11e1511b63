/*
 * Reads machineKey, appSettings and connection strings through ConfigurationManager and maps
 * connection entries into the project's own ConnectionStringSettings model, so callers never
 * handle System.Configuration types.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Configuration;

namespace SelteRo.Common2.Services.Asp
{
    public class WebConfiguration : IWebConfiguration
    {
        public string GetDecryptionKey()
        {
            // Returns an empty string when the section is missing, is not a MachineKeySection, or
            // has a null key.
            return (ConfigurationManager.GetSection("system.web/machineKey") as MachineKeySection)?.DecryptionKey ?? string.Empty;
        }

        public string GetAppSetting(string settingName)
        {
            var values = ConfigurationManager.AppSettings.GetValues(settingName);
            // When a key has several values the last one is returned, and a missing key gives
            // null.
            return values == null || !values.Any() ? null : values.Last();
        }

        public string[] GetAppSettingValues(string settingName)
        {
            var values = ConfigurationManager.AppSettings.GetValues(settingName);
            // Never returns null: a missing key gives an empty array.
            return values == null || !values.Any() ? new string[] { } : values;
        }

        public Model.Asp.ConnectionStringSettings GetConnectionString(string connectionStringName)
        {
            var connectionString = ConfigurationManager.ConnectionStrings[connectionStringName];
            // An unknown name gives null rather than throwing.
            return connectionString == null ? null : Map(connectionString);
        }

        public IEnumerable<Model.Asp.ConnectionStringSettings> GetConnectionStrings()
        {
            // The result is lazy, so the mapping runs again each time it is enumerated.
            return ConfigurationManager.ConnectionStrings.Cast<ConnectionStringSettings>().Select(c => Map(c));
        }

        private Model.Asp.ConnectionStringSettings Map(System.Configuration.ConnectionStringSettings connectionStringSettings)
        {
            return new Model.Asp.ConnectionStringSettings()
            {
                ConnectionString = connectionStringSettings.ConnectionString,
                ProviderName = connectionStringSettings.ProviderName,
                Name = connectionStringSettings.Name,
            };
        }
    }
}
