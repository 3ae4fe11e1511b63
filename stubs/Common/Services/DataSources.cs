// Stand-in for the maker's item data sources (SelteRo.Common.ItemDataSources, SelteRo.Common.Services.DataSourceProvider, PlantAnApp.Lists.Models.ListItem): lists of items taken from a named source.
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Portals;
using PlantAnApp.Lists.Models;
using PlantAnApp.Specs;
using SelteRo.Common.ItemDataSources;

namespace PlantAnApp.Lists.Models
{
    public class ListItem
    {
        public ListItem(string text, string value, string id)
        {
            Text = text;
            Value = value;
            Id = id;
        }

        public string Text { get; set; }
        public string Value { get; set; }
        public string Id { get; set; }
    }
}

namespace SelteRo.Common.ItemDataSources
{
    /// <summary>A data source: the type giving its items and that type's settings.</summary>
    [SpecFolder("ItemDataSources")]
    [System.Xml.Serialization.XmlType("ItemDataSourceSpec")]
    public class ItemDataSourceDefinition : ISpec
    {
        public string Id { get; set; }
        public string TypeStr { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public SettingsDictionary Settings { get; set; } = new SettingsDictionary();
    }

    /// <summary>Implemented by the type a data source definition names.</summary>
    public interface IItemDataSource
    {
        IEnumerable<ListItem> GetItems(AppInfo appInfo, PortalSettings portalSettings, SettingsDictionary settings);
    }
}

namespace SelteRo.Common.Services
{
    public class DataSourceProvider
    {
        public IEnumerable<ListItem> GetItemsFromDatasourceRequestBased(AppInfo appInfo, IDictionary<string, ItemDataSourceDefinition> itemDataSourceDefinition, PortalSettings portalSettings, string dataSource)
        {
            return GetItemsFromDatasourceWithSettingsRequestBased(appInfo, itemDataSourceDefinition, portalSettings, dataSource, null);
        }

        /// <summary>
        /// Items of the named source, made by the type its definition names; the given settings
        /// override the definition's. A name not in the definitions gives no items.
        /// </summary>
        public IEnumerable<ListItem> GetItemsFromDatasourceWithSettingsRequestBased(AppInfo appInfo, IDictionary<string, ItemDataSourceDefinition> itemDataSourceDefinition, PortalSettings portalSettings, string dataSource, SettingsDictionary settings)
        {
            if (string.IsNullOrEmpty(dataSource) || itemDataSourceDefinition == null || !itemDataSourceDefinition.TryGetValue(dataSource, out var definition))
                return Enumerable.Empty<ListItem>();

            var type = Type.GetType(definition.TypeStr, true);
            if (!(Activator.CreateInstance(type) is IItemDataSource source))
                throw new InvalidOperationException($"The data source {dataSource} names {definition.TypeStr}, which is no item data source.");

            var merged = new SettingsDictionary();
            foreach (var setting in (definition.Settings ?? new SettingsDictionary()).Concat(settings ?? new SettingsDictionary()))
                merged[setting.Key] = setting.Value;

            return source.GetItems(appInfo, portalSettings, merged) ?? Enumerable.Empty<ListItem>();
        }
    }
}
