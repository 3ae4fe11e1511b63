/*
 * Extends DNN's ITabController with page lookup by path, child listing, URL building, reordering,
 * XML import and export, deletion and tab-path generation.
 */
using System.Collections.Generic;
using System.Xml;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Abstractions.Portals;

namespace SelteRo.Common2.Services.Dnn
{
    public interface ITabService: ITabController
    {
        /// <summary>
        /// Returns a tab ID as an int, not a TabInfo.
        /// </summary>
        int GetTabByTabPath(int portalId, string tabPath, string cultureCode);
        TabInfo CurrentPage { get; }
        List<TabInfo> GetTabsByParent(int portalId, int parentId);
        string GetUrl(int tabId);
        string GetUrl(int tabId, IPortalSettings portalSettings);
        void UpdateTabOrder(TabInfo tab, int newTabOrder);
        TabInfo ImportTab(XmlNode tabNode, TabInfo tab, int portalId);

        /// <summary>
        /// With only the tab passed, noPanes stays false and includeContent stays true.
        /// </summary>
        string ExportTab(TabInfo tab, bool noPanes = false, bool includeContent = true);

        void DeleteTab(int tabId, int portalId, bool deleteDescendants);
        string GenerateTabPath(int parentId, string tabName);
    }
}
