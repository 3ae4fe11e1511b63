/*
 * Exposes two request-based item lookups from DataSourceProvider through IDataSourceService. The
 * methods are explicit interface implementations, so they are reached only through an
 * IDataSourceService reference. Each one passes its arguments unchanged to the matching base
 * method.
 */
using PlantAnApp.Lists.Models;
using SelteRo.Common;
using SelteRo.Common.ItemDataSources;
using System.Collections.Generic;
using SelteRo.Common.Services;
using DotNetNuke.Entities.Portals;

namespace SelteRo.Common2.Services.DataSources
{
	public class DataSourceService : DataSourceProvider, IDataSourceService
	{
		IEnumerable<ListItem> IDataSourceService.GetItemsFromDatasourceRequestBased(AppInfo appInfo, IDictionary<string, ItemDataSourceDefinition> itemDataSourceDefinition, PortalSettings portalSettings, string dataSource)
		{
			return base.GetItemsFromDatasourceRequestBased(appInfo, itemDataSourceDefinition, portalSettings, dataSource);
		}

		IEnumerable<ListItem> IDataSourceService.GetItemsFromDatasourceWithSettingsRequestBased(AppInfo appInfo, IDictionary<string, ItemDataSourceDefinition> itemDataSourceDefinition, PortalSettings portalSettings, string dataSource, SettingsDictionary settings)
		{
			return base.GetItemsFromDatasourceWithSettingsRequestBased(appInfo, itemDataSourceDefinition, portalSettings, dataSource, settings);
		}
	}
}
