// Stand-in for the maker's connector value access (PlantAnApp.Connectors.Services.ConnectorDataValueAccess): typed values of a credential store entry.
using System;
using System.Collections.Generic;
using SelteRo.Common.CredentialStore;

namespace PlantAnApp.Connectors.Services
{
    public static class ConnectorDataValueAccess
    {
        /// <summary>The entry's value of the key as text; null when it has none (a required value that is missing throws).</summary>
        public static string GetValue(CredentialEntry entry, string key, bool required) => GetValue(entry, key, (string)null, required);

        public static string GetValue(CredentialEntry entry, string key, string defaultValue, bool required) => Get(entry, key, defaultValue, required);

        public static int GetValue(CredentialEntry entry, string key, int defaultValue, bool required) => Get(entry, key, defaultValue, required);

        public static bool GetValue(CredentialEntry entry, string key, bool defaultValue, bool required) => Get(entry, key, defaultValue, required);

        private static T Get<T>(CredentialEntry entry, string key, T defaultValue, bool required)
        {
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));
            var values = entry.GetValues();
            if (required && (!values.TryGetValue(key, out var value) || string.IsNullOrEmpty(Convert.ToString(value))))
                throw new KeyNotFoundException("The entry '" + entry.Title + "' has no value for '" + key + "'.");
            return values.GetValue(key, defaultValue);
        }
    }
}
