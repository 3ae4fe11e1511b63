/*
 * Loads configuration definitions of type TDef from a folder under the running app's base path and
 * hands out each definition's Implementation by id. The folder name comes from TDef's type name in
 * the constructor, and the app info is looked up once on first use. Definitions are reloaded on
 * every call, so no result is cached here.
 */
using System;
using System.Collections.Generic;
using SelteRo.Common;
using SelteRo.Common.ConfigFolder;
using SelteRo.Common2.EntryPoint;
using SelteRo.Common2.Model.Contracts;
using SelteRo.Common2.Services.Config;

namespace SelteRo.Common2.Services.Config
{
    public class ConfigService<TApp, TDef, TType> : IConfigService<TApp, TDef, TType>
        where TDef : IConfigEntryDefinition<TType>, new()
        where TType : class
        where TApp : InjectableAppBase
    {
        private AppInfo _AppInfo;
        /// <summary>
        /// Reads the public static "Instance" property of TApp by reflection on first access and
        /// keeps its AppInfo in _AppInfo for later calls.
        /// </summary>
        private AppInfo AppInfo => _AppInfo ?? (_AppInfo = (typeof(TApp).GetProperty("Instance")
            .GetValue(null, null) as TApp).AppInfo);

        private string ConfigSection { get; set; }

        public ConfigService()
        {
            var tDefNameStr = typeof(TDef).Name;
            // Drops a trailing "Definition" or "Def" (any case) and pluralises, so
            // "WidgetDefinition" and "WidgetDef" both give "Widgets"; if neither suffix matches,
            // ConfigSection stays null.
            foreach (var suffix in new[] { "Definition", "Def" })
            {
                if(tDefNameStr.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                    ConfigSection = tDefNameStr.Substring(0, tDefNameStr.Length - suffix.Length) + "s";
            }
        }

        public IDictionary<string, TDef> GetDefinitions()
        {
            return GetDefinitions("Id,Name");
        }

        public IDictionary<string, TDef> GetDefinitions(string idColumns)
        {
            return new ConfigFolder<TDef>(AppInfo.BasePath + "\\Config\\" + ConfigSection, AppInfo.MasterCacheKey, AppInfo).GetItems(null, idColumns);
        }

        public TType GetImplementation(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
                return null;

            // Loads the full definition set for each lookup, keyed on the default "Id,Name"
            // columns.
            var items = GetDefinitions();
            if (!items.ContainsKey(id))
                return null;

            return items[id].Implementation;
        }
    }
}
