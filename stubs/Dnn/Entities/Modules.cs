// Stand-in for DNN's modules: module placements, desktop modules, definitions, their controllers and module export/import, over the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Search;
using DotNetNuke.Services.Search.Entities;

namespace DotNetNuke.Entities.Modules
{
    /// <summary>A module placed on a tab (one row per placement; placements of one module share its settings).</summary>
    public class ModuleInfo : ContentItem
    {
        public int TabModuleID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public int ModuleDefID { get; set; } = -1;
        public int DesktopModuleID { get; set; } = -1;
        public string ModuleTitle { get; set; }
        public string PaneName { get; set; }
        public int ModuleOrder { get; set; } = -1;
        public string Alignment { get; set; }
        public Guid UniqueId { get; set; } = Guid.NewGuid();
        public bool IsDeleted { get; set; }
        public Hashtable ModuleSettings { get; set; } = new Hashtable();
        public Hashtable TabModuleSettings { get; set; } = new Hashtable();
        public ModulePermissionCollection ModulePermissions { get; set; } = new ModulePermissionCollection();

        public ModuleDefinitionInfo ModuleDefinition => ModuleDefinitionController.GetModuleDefinitions().TryGetValue(ModuleDefID, out var definition) ? definition : null;

        public DesktopModuleInfo DesktopModule =>
            InMemorySite.DesktopModules.ToList().FirstOrDefault(d => d.DesktopModuleID == (DesktopModuleID != -1 ? DesktopModuleID : ModuleDefinition?.DesktopModuleID ?? -1))
            ?? new DesktopModuleInfo();

        /// <summary>A copy with its own settings and permissions.</summary>
        public ModuleInfo Clone()
        {
            var clone = (ModuleInfo)MemberwiseClone();
            clone.ModuleSettings = new Hashtable(ModuleSettings);
            clone.TabModuleSettings = new Hashtable(TabModuleSettings);
            clone.ModulePermissions = new ModulePermissionCollection(ModulePermissions);
            return clone;
        }
    }

    public class DesktopModuleInfo
    {
        public int DesktopModuleID { get; set; } = -1;
        public int PackageID { get; set; } = -1;
        public string ModuleName { get; set; }
        public string FriendlyName { get; set; }
        public string FolderName { get; set; }
        public string Version { get; set; }
        public string BusinessControllerClass { get; set; }
        public bool IsPortable { get; set; }
    }

    public class PortalDesktopModuleInfo
    {
        public int PortalDesktopModuleID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public int DesktopModuleID { get; set; } = -1;
        public string FriendlyName { get; set; }
    }

    public interface IPortable
    {
        string ExportModule(int moduleId);
        void ImportModule(int moduleId, string content, string version, int userId);
    }

    public interface ISearchable
    {
        SearchItemInfoCollection GetSearchItems(ModuleInfo modInfo);
    }

    public interface IUpgradeable
    {
        string UpgradeModule(string version);
    }

    public abstract class ModuleSearchBase
    {
        public abstract IList<SearchDocument> GetModifiedSearchDocuments(ModuleInfo moduleInfo, DateTime beginDateUtc);
    }

    public interface IModuleController
    {
        ModuleInfo GetModule(int moduleId, int tabId, bool ignoreCache);
        IList<ModuleInfo> GetTabModulesByModule(int moduleID);
    }

    public class ModuleController : ServiceLocator<IModuleController, ModuleController>, IModuleController
    {
        /// <summary>The module's placement on the tab (any placement for tab -1).</summary>
        public ModuleInfo GetModule(int moduleId, int tabId, bool ignoreCache) =>
            InMemorySite.Modules.ToList().FirstOrDefault(m => m.ModuleID == moduleId && (tabId < 0 || m.TabID == tabId));

        /// <summary>
        /// Places the module on its tab. A module without id is new (it gets one); a module with an id gets
        /// another placement sharing that module's settings. Placing a module twice on one tab adds nothing.
        /// </summary>
        public int AddModule(ModuleInfo module)
        {
            lock (InMemorySite.Sync)
            {
                if (module.ModuleID == -1)
                    module.ModuleID = InMemorySite.NextId();
                else
                {
                    if (InMemorySite.Modules.Any(m => m.ModuleID == module.ModuleID && m.TabID == module.TabID))
                        return module.ModuleID;
                    var existing = InMemorySite.Modules.FirstOrDefault(m => m.ModuleID == module.ModuleID);
                    if (existing != null)
                        module.ModuleSettings = existing.ModuleSettings;
                }
                module.TabModuleID = InMemorySite.NextId();
                InMemorySite.Modules.Add(module);
                return module.ModuleID;
            }
        }

        public IList<ModuleInfo> GetTabModulesByModule(int moduleID) => InMemorySite.Modules.ToList().Where(m => m.ModuleID == moduleID).ToList();

        public Dictionary<int, ModuleInfo> GetTabModules(int tabId) =>
            InMemorySite.Modules.ToList().Where(m => m.TabID == tabId && !m.IsDeleted).ToDictionary(m => m.ModuleID);

        /// <summary>Writes the module, its definition and settings (and, when asked, its portable content) as a "module" element.</summary>
        public static XmlNode SerializeModule(XmlDocument xmlModule, ModuleInfo module, bool includeContent)
        {
            var node = xmlModule.CreateElement("module");
            TabController.Add(node, "moduleID", module.ModuleID.ToString());
            TabController.Add(node, "title", module.ModuleTitle);
            TabController.Add(node, "alignment", module.Alignment);
            TabController.Add(node, "panename", module.PaneName);
            TabController.Add(node, "moduleorder", module.ModuleOrder.ToString());
            TabController.Add(node, "definition", module.ModuleDefinition?.FriendlyName);
            // Only these fields, the two settings tables and the portable content are written;
            // DNN's export also carries the module's permissions, which this stub leaves out.
            AddSettings(TabController.Add(node, "modulesettings", null), "modulesetting", module.ModuleSettings);
            AddSettings(TabController.Add(node, "tabmodulesettings", null), "tabmodulesetting", module.TabModuleSettings);
            if (includeContent && module.DesktopModule.IsPortable && !string.IsNullOrEmpty(module.DesktopModule.BusinessControllerClass)
                && Reflection.CreateObject(module.DesktopModule.BusinessControllerClass, module.DesktopModule.BusinessControllerClass) is IPortable portable)
            {
                var content = portable.ExportModule(module.ModuleID);
                if (!string.IsNullOrEmpty(content))
                {
                    var contentNode = TabController.Add(node, "content", null);
                    contentNode.InnerXml = Common.Utilities.XmlUtils.XMLEncode(HttpUtility.HtmlEncode(content));
                }
            }
            return node;
        }

        private static void AddSettings(XmlNode parent, string name, Hashtable settings)
        {
            foreach (DictionaryEntry setting in settings)
            {
                var settingNode = TabController.Add(parent, name, null);
                TabController.Add(settingNode, "settingname", setting.Key.ToString());
                TabController.Add(settingNode, "settingvalue", Convert.ToString(setting.Value));
            }
        }

        /// <summary>Fills the module from a "module" node, places it on the tab when new, and imports its content.</summary>
        public static void DeserializeModule(XmlNode nodeModule, ModuleInfo module, int portalId, int tabId)
        {
            module.PortalID = portalId;
            module.TabID = tabId;
            module.ModuleTitle = nodeModule.SelectSingleNode("title")?.InnerText ?? module.ModuleTitle;
            module.Alignment = nodeModule.SelectSingleNode("alignment")?.InnerText ?? module.Alignment;
            module.PaneName = nodeModule.SelectSingleNode("panename")?.InnerText ?? module.PaneName;
            if (int.TryParse(nodeModule.SelectSingleNode("moduleorder")?.InnerText, out var order))
                module.ModuleOrder = order;
            var definition = ModuleDefinitionController.GetModuleDefinitionByFriendlyName(nodeModule.SelectSingleNode("definition")?.InnerText ?? "");
            if (definition != null)
            {
                module.ModuleDefID = definition.ModuleDefID;
                module.DesktopModuleID = definition.DesktopModuleID;
            }
            foreach (XmlNode setting in nodeModule.SelectNodes("modulesettings/modulesetting"))
                module.ModuleSettings[setting.SelectSingleNode("settingname")?.InnerText ?? ""] = setting.SelectSingleNode("settingvalue")?.InnerText;
            foreach (XmlNode setting in nodeModule.SelectNodes("tabmodulesettings/tabmodulesetting"))
                module.TabModuleSettings[setting.SelectSingleNode("settingname")?.InnerText ?? ""] = setting.SelectSingleNode("settingvalue")?.InnerText;
            if (new ModuleController().GetModule(module.ModuleID, tabId, false) == null)
                new ModuleController().AddModule(module);
            var content = nodeModule.SelectSingleNode("content");
            if (content != null && !string.IsNullOrEmpty(module.DesktopModule.BusinessControllerClass)
                && Reflection.CreateObject(module.DesktopModule.BusinessControllerClass, module.DesktopModule.BusinessControllerClass) is IPortable portable)
                portable.ImportModule(module.ModuleID, HttpUtility.HtmlDecode(content.InnerText), module.DesktopModule.Version, -1);
        }
    }

    public class DesktopModuleController
    {
        /// <summary>The desktop modules added to the portal (all of them for a negative portal id).</summary>
        public static Dictionary<int, DesktopModuleInfo> GetDesktopModules(int portalId)
        {
            var onPortal = InMemorySite.PortalDesktopModules.ToList().Where(p => p.PortalID == portalId).Select(p => p.DesktopModuleID).ToList();
            return InMemorySite.DesktopModules.ToList().Where(d => portalId < 0 || onPortal.Contains(d.DesktopModuleID)).ToDictionary(d => d.DesktopModuleID);
        }

        public static SortedList<string, PortalDesktopModuleInfo> GetPortalDesktopModules(int portalId)
        {
            var list = new SortedList<string, PortalDesktopModuleInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var portalModule in InMemorySite.PortalDesktopModules.ToList().Where(p => p.PortalID == portalId))
                list[portalModule.FriendlyName] = portalModule;
            return list;
        }

        public static DesktopModuleInfo GetDesktopModule(int desktopModuleId, int portalId) =>
            GetDesktopModules(portalId).TryGetValue(desktopModuleId, out var desktopModule) ? desktopModule : null;

        public static DesktopModuleInfo GetDesktopModuleByFriendlyName(string friendlyName) =>
            InMemorySite.DesktopModules.ToList().FirstOrDefault(d => string.Equals(d.FriendlyName, friendlyName, StringComparison.OrdinalIgnoreCase));

        public static DesktopModuleInfo GetDesktopModuleByModuleName(string moduleName, int portalId) =>
            GetDesktopModules(portalId).Values.FirstOrDefault(d => string.Equals(d.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase));

        public static PortalDesktopModuleInfo GetPortalDesktopModule(int portalId, int desktopModuleId) =>
            InMemorySite.PortalDesktopModules.ToList().FirstOrDefault(p => p.PortalID == portalId && p.DesktopModuleID == desktopModuleId);

        /// <summary>Adds or updates a desktop module.</summary>
        public static int SaveDesktopModule(DesktopModuleInfo desktopModule, bool saveChildren, bool clearCache)
        {
            // saveChildren and clearCache are ignored. The definitions are not saved along with
            // the desktop module, as DNN does when saveChildren is true, and nothing is cached
            // here.
            lock (InMemorySite.Sync)
            {
                InMemorySite.DesktopModules.RemoveAll(d => d.DesktopModuleID == desktopModule.DesktopModuleID);
                if (desktopModule.DesktopModuleID == -1)
                    desktopModule.DesktopModuleID = InMemorySite.NextId();
                InMemorySite.DesktopModules.Add(desktopModule);
                return desktopModule.DesktopModuleID;
            }
        }

        /// <summary>Adds the desktop module to the portal (once); with addPermissions its administrators may deploy it.</summary>
        public static int AddDesktopModuleToPortal(int portalId, int desktopModuleId, bool addPermissions, bool clearCache)
        {
            lock (InMemorySite.Sync)
            {
                var existing = GetPortalDesktopModule(portalId, desktopModuleId);
                if (existing != null)
                    return existing.PortalDesktopModuleID;
                var desktopModule = InMemorySite.DesktopModules.FirstOrDefault(d => d.DesktopModuleID == desktopModuleId)
                    ?? throw new ArgumentException("No desktop module " + desktopModuleId + ".", nameof(desktopModuleId));
                var portalModule = new PortalDesktopModuleInfo { PortalDesktopModuleID = InMemorySite.NextId(), PortalID = portalId, DesktopModuleID = desktopModuleId, FriendlyName = desktopModule.FriendlyName };
                InMemorySite.PortalDesktopModules.Add(portalModule);
                var deploy = new PermissionController().GetPermissionByCodeAndKey("SYSTEM_DESKTOPMODULE", "DEPLOY").Cast<PermissionInfo>().FirstOrDefault();
                var portal = Portals.PortalController.Instance.GetPortal(portalId);
                if (addPermissions && deploy != null && portal != null)
                    DesktopModulePermissionController.AddDesktopModulePermission(new DesktopModulePermissionInfo(deploy)
                        { PortalDesktopModuleID = portalModule.PortalDesktopModuleID, RoleID = portal.AdministratorRoleId, AllowAccess = true });
                return portalModule.PortalDesktopModuleID;
            }
        }

        /// <summary>Removes the desktop module, its definitions and its portal entries with their permissions.</summary>
        public void DeleteDesktopModule(int desktopModuleID)
        {
            lock (InMemorySite.Sync)
            {
                foreach (var portalModule in InMemorySite.PortalDesktopModules.Where(p => p.DesktopModuleID == desktopModuleID).ToList())
                    InMemorySite.DesktopModulePermissions.RemoveAll(p => p.PortalDesktopModuleID == portalModule.PortalDesktopModuleID);
                InMemorySite.PortalDesktopModules.RemoveAll(p => p.DesktopModuleID == desktopModuleID);
                InMemorySite.ModuleDefinitions.RemoveAll(d => d.DesktopModuleID == desktopModuleID);
                InMemorySite.DesktopModules.RemoveAll(d => d.DesktopModuleID == desktopModuleID);
            }
        }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleEventArgs : EventArgs
    {
        public ModuleInfo Module { get; set; }
    }
}

namespace DotNetNuke.Entities.Modules.Definitions
{
    public class ModuleDefinitionInfo
    {
        public int ModuleDefID { get; set; } = -1;
        public int DesktopModuleID { get; set; } = -1;
        public string FriendlyName { get; set; }
    }

    public class ModuleDefinitionController
    {
        public static Dictionary<int, ModuleDefinitionInfo> GetModuleDefinitions() =>
            InMemorySite.ModuleDefinitions.ToList().ToDictionary(d => d.ModuleDefID);

        public static ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string friendlyName) =>
            InMemorySite.ModuleDefinitions.ToList().FirstOrDefault(d => string.Equals(d.FriendlyName, friendlyName, StringComparison.OrdinalIgnoreCase));

        public static ModuleDefinitionInfo GetModuleDefinitionByFriendlyName(string friendlyName, int desktopModuleID) =>
            InMemorySite.ModuleDefinitions.ToList().FirstOrDefault(d => d.DesktopModuleID == desktopModuleID && string.Equals(d.FriendlyName, friendlyName, StringComparison.OrdinalIgnoreCase));
    }
}

namespace DotNetNuke.Services.Search
{
    public class SearchItemInfo
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int Author { get; set; } = -1;
        public DateTime PubDate { get; set; }
        public int ModuleId { get; set; } = -1;
        public string SearchKey { get; set; }
        public string Content { get; set; }
        public string GUID { get; set; }
    }

    public class SearchItemInfoCollection : List<SearchItemInfo>
    {
    }
}

namespace DotNetNuke.Services.Search.Entities
{
    public class SearchDocument
    {
        public string UniqueKey { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Body { get; set; }
        public int AuthorUserId { get; set; } = -1;
        public int ModuleId { get; set; } = -1;
        public DateTime ModifiedTimeUtc { get; set; }
        public string QueryString { get; set; }
        public bool IsActive { get; set; }
    }
}
