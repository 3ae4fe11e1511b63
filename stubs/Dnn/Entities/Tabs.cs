// Stand-in for DNN's pages (tabs): tab info, the tab controllers and tab export/import, over the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Security.Permissions;

namespace DotNetNuke.Entities.Content
{
    public class ContentItem
    {
        public int TabID { get; set; } = -1;
        public int ModuleID { get; set; } = -1;
    }
}

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo : ContentItem
    {
        private string fullUrl;

        public string TabName { get; set; }
        public string Title { get; set; }
        public int PortalID { get; set; } = -1;
        public int ParentId { get; set; } = -1;
        public int Level { get; set; }
        public string TabPath { get; set; }
        public int TabOrder { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsSecure { get; set; }
        public Hashtable TabSettings { get; set; } = new Hashtable();
        public TabPermissionCollection TabPermissions { get; set; } = new TabPermissionCollection();

        /// <summary>The page's URL (the navigation URL unless one was set).</summary>
        public string FullUrl
        {
            get => fullUrl ?? new NavigationManager().NavigateURL(TabID);
            set => fullUrl = value;
        }
    }

    /// <summary>A portal's tabs by id.</summary>
    public class TabCollection : Dictionary<int, TabInfo>
    {
        public TabCollection() { }
        public TabCollection(IEnumerable<TabInfo> tabs)
        {
            foreach (var tab in tabs)
                this[tab.TabID] = tab;
        }

        /// <summary>All tabs below the tab, at any depth.</summary>
        public List<TabInfo> DescendentsOf(int tabId)
        {
            var found = new List<TabInfo>();
            foreach (var child in Values.Where(t => t.ParentId == tabId).ToList())
            {
                found.Add(child);
                found.AddRange(DescendentsOf(child.TabID));
            }
            return found;
        }
    }

    public interface ITabController
    {
        int AddTab(TabInfo tab);
        TabInfo GetTab(int tabId, int portalId, bool ignoreCache);
        TabCollection GetTabsByPortal(int portalId);
        void UpdateTabSetting(int tabId, string settingName, string settingValue);
    }

    public class TabController : ServiceLocator<ITabController, TabController>, ITabController
    {
        public static TabInfo CurrentPage => PortalSettings.Current?.ActiveTab;

        /// <summary>Adds the tab under its parent, giving it its level, path and the next order.</summary>
        public int AddTab(TabInfo tab)
        {
            lock (InMemorySite.Sync)
            {
                tab.TabID = InMemorySite.NextId();
                tab.TabOrder = InMemorySite.Tabs.Where(t => t.PortalID == tab.PortalID && t.ParentId == tab.ParentId).Select(t => t.TabOrder).DefaultIfEmpty(-1).Max() + 2;
                Place(tab);
                InMemorySite.Tabs.Add(tab);
                return tab.TabID;
            }
        }

        public void UpdateTab(TabInfo updatedTab)
        {
            lock (InMemorySite.Sync)
            {
                var index = InMemorySite.Tabs.FindIndex(t => t.TabID == updatedTab.TabID);
                if (index < 0)
                    return;
                // Only this tab's level and path are recomputed, so tabs below it keep their old
                // ones; DNN's UpdateTab also rewrites the paths of child tabs when a tab is
                // renamed or moved.
                Place(updatedTab);
                InMemorySite.Tabs[index] = updatedTab;
            }
        }

        private static void Place(TabInfo tab)
        {
            var parent = InMemorySite.Tabs.FirstOrDefault(t => t.TabID == tab.ParentId);
            tab.Level = parent == null ? 0 : parent.Level + 1;
            tab.TabPath = Globals.GenerateTabPath(tab.ParentId, tab.TabName);
        }

        /// <summary>Deletes the tab only when no tab is below it.</summary>
        public void DeleteTab(int tabId, int portalId)
        {
            if (GetTab(tabId, portalId, false) != null && !InMemorySite.Tabs.ToList().Any(t => t.ParentId == tabId))
                HardDeleteTabInternal(tabId, portalId);
        }

        private void HardDeleteTabInternal(int tabId, int portalId)
        {
            lock (InMemorySite.Sync)
            {
                InMemorySite.Tabs.RemoveAll(t => t.TabID == tabId && t.PortalID == portalId);
                InMemorySite.Modules.RemoveAll(m => m.TabID == tabId);
            }
        }

        /// <summary>The tab, of the portal or of any portal for -1.</summary>
        public TabInfo GetTab(int tabId, int portalId, bool ignoreCache) =>
            InMemorySite.Tabs.ToList().FirstOrDefault(t => t.TabID == tabId && (portalId < 0 || t.PortalID == portalId));

        public TabCollection GetTabsByPortal(int portalId) => new TabCollection(InMemorySite.Tabs.ToList().Where(t => t.PortalID == portalId));

        /// <summary>The stand-in keeps no tab cache: nothing to clear.</summary>
        public void ClearCache(int portalId)
        {
        }

        public void UpdateTabSetting(int tabId, string settingName, string settingValue)
        {
            var tab = GetTab(tabId, -1, false) ?? throw new ArgumentException("No tab " + tabId + ".", nameof(tabId));
            tab.TabSettings[settingName] = settingValue;
        }

        /// <summary>
        /// cultureCode is ignored in this stub, which matches on portal and path alone; DNN also
        /// uses it to choose among a page's localized versions.
        /// </summary>
        public static int GetTabByTabPath(int portalId, string tabPath, string cultureCode) =>
            InMemorySite.Tabs.ToList().FirstOrDefault(t => t.PortalID == portalId && string.Equals(t.TabPath, tabPath, StringComparison.OrdinalIgnoreCase))?.TabID ?? -1;

        public static List<TabInfo> GetTabsByParent(int parentId, int portalId) =>
            InMemorySite.Tabs.ToList().Where(t => t.PortalID == portalId && t.ParentId == parentId).OrderBy(t => t.TabOrder).ToList();

        /// <summary>Writes the tab, its settings and its modules by pane as the document's "tab" element.</summary>
        public static XmlNode SerializeTab(XmlDocument tabXml, TabInfo objTab, bool includeContent)
        {
            var tabNode = tabXml.CreateElement("tab");
            Add(tabNode, "tabid", objTab.TabID.ToString());
            Add(tabNode, "name", objTab.TabName);
            Add(tabNode, "title", objTab.Title);
            Add(tabNode, "visible", objTab.IsVisible.ToString());
            var settings = Add(tabNode, "tabsettings", null);
            foreach (DictionaryEntry setting in objTab.TabSettings)
            {
                var settingNode = Add(settings, "tabsetting", null);
                Add(settingNode, "settingname", setting.Key.ToString());
                Add(settingNode, "settingvalue", Convert.ToString(setting.Value));
            }
            var panes = Add(tabNode, "panes", null);
            foreach (var pane in new ModuleController().GetTabModules(objTab.TabID).Values.GroupBy(m => m.PaneName))
            {
                var paneNode = Add(panes, "pane", null);
                Add(paneNode, "name", pane.Key);
                var modules = Add(paneNode, "modules", null);
                foreach (var module in pane.OrderBy(m => m.ModuleOrder))
                    modules.AppendChild(ModuleController.SerializeModule(tabXml, module, includeContent));
            }
            if (tabXml.DocumentElement == null)
                tabXml.AppendChild(tabNode);
            return tabNode;
        }

        /// <summary>Fills the tab from a "tab" node (added when new); modules are merged, replaced or ignored.</summary>
        public static TabInfo DeserializeTab(XmlNode tabNode, TabInfo tab, int portalId, PortalTemplateModuleAction mergeTabs)
        {
            tab = tab ?? new TabInfo();
            tab.PortalID = portalId;
            tab.TabName = tabNode.SelectSingleNode("name")?.InnerText ?? tab.TabName;
            tab.Title = tabNode.SelectSingleNode("title")?.InnerText ?? tab.Title;
            if (bool.TryParse(tabNode.SelectSingleNode("visible")?.InnerText, out var visible))
                tab.IsVisible = visible;
            foreach (XmlNode setting in tabNode.SelectNodes("tabsettings/tabsetting"))
                tab.TabSettings[setting.SelectSingleNode("settingname")?.InnerText ?? ""] = setting.SelectSingleNode("settingvalue")?.InnerText;
            var controller = new TabController();
            if (controller.GetTab(tab.TabID, portalId, false) == null)
                controller.AddTab(tab);
            else
                controller.UpdateTab(tab);
            if (mergeTabs == PortalTemplateModuleAction.Ignore)
                return tab;
            if (mergeTabs == PortalTemplateModuleAction.Replace)
                lock (InMemorySite.Sync)
                    InMemorySite.Modules.RemoveAll(m => m.TabID == tab.TabID);
            foreach (XmlNode pane in tabNode.SelectNodes("panes/pane"))
                foreach (XmlNode moduleNode in pane.SelectNodes("modules/module"))
                    ModuleController.DeserializeModule(moduleNode, new ModuleInfo { PaneName = pane.SelectSingleNode("name")?.InnerText }, portalId, tab.TabID);
            return tab;
        }

        internal static XmlNode Add(XmlNode parent, string name, string value)
        {
            var node = (parent.OwnerDocument ?? (XmlDocument)parent).CreateElement(name);
            if (value != null)
                node.InnerText = value;
            parent.AppendChild(node);
            return node;
        }
    }

    public interface ITabModulesController
    {
        ArrayList GetTabModules(TabInfo tab);
    }

    public class TabModulesController : ServiceLocator<ITabModulesController, TabModulesController>, ITabModulesController
    {
        /// <summary>The modules placed on the tab, in pane order.</summary>
        public ArrayList GetTabModules(TabInfo tab) =>
            new ArrayList(new ModuleController().GetTabModules(tab.TabID).Values.OrderBy(m => m.ModuleOrder).ToList());
    }
}
