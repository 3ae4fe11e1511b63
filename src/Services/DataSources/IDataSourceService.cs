using SelteRo.Common;
using SelteRo.Common.ItemDataSources;
using DotNetNuke.Entities.Portals;
using PlantAnApp.Lists.Models;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.DataSources
{
    /// <summary>
    /// Both methods take the data source by name and resolve it through the supplied definitions
    /// map, so a name missing from the map cannot resolve.
    /// </summary>
    public interface IDataSourceService
    {
        /// <summary>
        /// Get a list of items from a datasource.
        /// This filters the returned results based on the allow_expand/allow_filter options.
        /// </summary>
        /// <param name="appInfo"></param>
        /// <param name="itemDataSourceDefinition"></param>
        /// <param name="portalSettings"></param>
        /// <param name="dataSource"></param>
        /// <returns></returns>
        IEnumerable<ListItem> GetItemsFromDatasourceRequestBased(
            AppInfo appInfo,
            IDictionary<string, ItemDataSourceDefinition> itemDataSourceDefinition,
            PortalSettings portalSettings,
            string dataSource);

        /// <summary>
        /// Get a list of items from a datasource.
        /// This filters the returned results based on the allow_expand/allow_filter options.
        /// </summary>
        /// <param name="appInfo"></param>
        /// <param name="itemDataSourceDefinition"></param>
        /// <param name="portalSettings"></param>
        /// <param name="dataSource"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        IEnumerable<ListItem> GetItemsFromDatasourceWithSettingsRequestBased(
            AppInfo appInfo,
            IDictionary<string, ItemDataSourceDefinition> itemDataSourceDefinition,
            PortalSettings portalSettings,
            string dataSource,
            SettingsDictionary settings);
    }
}
