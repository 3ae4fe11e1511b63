// Stand-in for DNN's portals: portal info and settings, aliases, their controllers and the favicon setting, over the in-memory site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.Security;

namespace DotNetNuke.Entities.Portals
{
    public enum PortalTemplateModuleAction { Ignore, Merge, Replace }

    public class PortalInfo : IPortalInfo
    {
        public int PortalID { get; set; } = -1;
        int IPortalInfo.PortalId => PortalID;
        public string PortalName { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public string HomeDirectory { get; set; }
        public string HomeDirectoryMapPath =>
            Path.Combine(Globals.ApplicationMapPath, (HomeDirectory ?? "").Replace('/', Path.DirectorySeparatorChar));
        public int HomeTabId { get; set; } = -1;
        public string CultureCode { get; set; }
        public string DefaultLanguage { get; set; }
        public string AdministratorRoleName { get; set; }
        public int AdministratorRoleId { get; set; } = -1;
        public string RegisteredRoleName { get; set; }
        public int AdministratorId { get; set; } = -1;
    }

    public class PortalSettings : IPortalSettings
    {
        public PortalSettings()
        {
        }

        public PortalSettings(int portalId) : this(-1, portalId)
        {
        }

        public PortalSettings(int tabId, int portalId)
        {
            Load(tabId, portalId, PortalAliasController.Instance.GetPortalAliasesByPortalId(portalId)
                .OrderByDescending(a => a.IsPrimary).FirstOrDefault());
        }

        public PortalSettings(int tabId, PortalAliasInfo portalAlias)
        {
            Load(tabId, portalAlias?.PortalID ?? -1, portalAlias);
        }

        /// <summary>The settings of the current request (set by the host per request).</summary>
        public static PortalSettings Current => HttpContext.Current?.Items["PortalSettings"] as PortalSettings;

        public int PortalId { get; set; } = -1;
        public string PortalName { get; set; }
        public Guid GUID { get; set; }
        public string CultureCode { get; set; }
        public string DefaultLanguage { get; set; }
        public string HomeDirectory { get; set; }
        public string HomeDirectoryMapPath { get; set; }
        public string AdministratorRoleName { get; set; }
        public int AdministratorRoleId { get; set; } = -1;
        public string RegisteredRoleName { get; set; }
        public int AdministratorId { get; set; } = -1;
        public int HomeTabId { get; set; } = -1;
        public bool SSLEnabled { get; set; }
        public TabInfo ActiveTab { get; set; }
        public PortalAliasInfo PortalAlias { get; set; }

        private void Load(int tabId, int portalId, PortalAliasInfo alias)
        {
            PortalAlias = alias;
            var portal = PortalController.Instance.GetPortal(portalId);
            if (portal == null)
                return;
            PortalId = portal.PortalID;
            PortalName = portal.PortalName;
            GUID = portal.GUID;
            CultureCode = portal.CultureCode;
            DefaultLanguage = portal.DefaultLanguage;
            HomeDirectory = portal.HomeDirectory;
            HomeDirectoryMapPath = portal.HomeDirectoryMapPath;
            AdministratorRoleName = portal.AdministratorRoleName;
            AdministratorRoleId = portal.AdministratorRoleId;
            RegisteredRoleName = portal.RegisteredRoleName;
            AdministratorId = portal.AdministratorId;
            HomeTabId = portal.HomeTabId;
            SSLEnabled = PortalController.GetPortalSettingAsBoolean("SSLEnabled", portalId, false);
            var tabs = new TabController();
            ActiveTab = tabs.GetTab(tabId, portalId, false) ?? tabs.GetTab(portal.HomeTabId, portalId, false);
        }
    }

    public interface IPortalController
    {
        IPortalSettings GetCurrentSettings();
        PortalInfo GetPortal(int portalId);
        ArrayList GetPortals();
        Dictionary<string, string> GetPortalSettings(int portalId);
    }

    public class PortalController : ServiceLocator<IPortalController, PortalController>, IPortalController
    {
        public IPortalSettings GetCurrentSettings() => PortalSettings.Current;

        public PortalInfo GetPortal(int portalId) => InMemorySite.Portals.FirstOrDefault(p => p.PortalID == portalId);

        public ArrayList GetPortals() => new ArrayList(InMemorySite.Portals.ToList());

        public Dictionary<string, string> GetPortalSettings(int portalId)
        {
            lock (InMemorySite.Sync)
                return InMemorySite.PortalSettings.TryGetValue(portalId, out var settings)
                    ? new Dictionary<string, string>(settings, StringComparer.OrdinalIgnoreCase)
                    : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Every portal here holds its own content, so the portal is its own effective portal.</summary>
        public static int GetEffectivePortalId(int portalId) => portalId;

        public static string GetPortalSetting(string settingName, int portalId, string defaultValue) =>
            Instance.GetPortalSettings(portalId).TryGetValue(settingName, out var value) ? value : defaultValue;

        public static bool GetPortalSettingAsBoolean(string key, int portalId, bool defaultValue)
        {
            var value = GetPortalSetting(key, portalId, null);
            return string.IsNullOrEmpty(value) ? defaultValue
                : value.StartsWith("Y", StringComparison.OrdinalIgnoreCase) || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static void UpdatePortalSetting(int portalID, string settingName, string settingValue, bool clearCache)
        {
            // clearCache is ignored because this stub caches no settings; the new value is seen at
            // once by every later read.
            lock (InMemorySite.Sync)
            {
                if (!InMemorySite.PortalSettings.TryGetValue(portalID, out var settings))
                    InMemorySite.PortalSettings[portalID] = settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                settings[settingName] = settingValue;
            }
        }

        /// <summary>Bumps the portal's "CrmVersion" setting, the version client resource URLs carry.</summary>
        public static void IncrementCrmVersion(int portalId)
        {
            // When the stored value is not a number, TryParse leaves version at 0, so the setting
            // becomes "1". DNN's version leaves a setting it cannot parse unchanged.
            int.TryParse(GetPortalSetting("CrmVersion", portalId, "1"), out var version);
            UpdatePortalSetting(portalId, "CrmVersion", (version + 1).ToString(), true);
        }

        public static string GetEncryptedString(string settingName, int portalID, string passPhrase)
        {
            var value = GetPortalSetting(settingName, portalID, "");
            return string.IsNullOrEmpty(value) ? value : FIPSCompliant.DecryptAES(value, passPhrase, Entities.Host.Host.GUID);
        }
    }

    public class PortalAliasInfo : IPortalAliasInfo
    {
        public PortalAliasInfo()
        {
        }

        /// <summary>A copy of the alias.</summary>
        public PortalAliasInfo(PortalAliasInfo alias)
        {
            PortalAliasID = alias.PortalAliasID;
            PortalID = alias.PortalID;
            HTTPAlias = alias.HTTPAlias;
            IsPrimary = alias.IsPrimary;
            CultureCode = alias.CultureCode;
        }

        public int PortalAliasID { get; set; } = -1;
        public int PortalID { get; set; } = -1;
        public string HTTPAlias { get; set; }
        public bool IsPrimary { get; set; }
        public string CultureCode { get; set; } = "";

        public string HttpAlias { get => HTTPAlias; set => HTTPAlias = value; }
        public int PortalId => PortalID;
        public int PortalAliasId => PortalAliasID;
    }

    /// <summary>The aliases by their HTTP alias.</summary>
    public class PortalAliasCollection : Dictionary<string, PortalAliasInfo>
    {
        public PortalAliasCollection() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public interface IPortalAliasController
    {
        PortalAliasInfo GetPortalAlias(string alias);
        PortalAliasInfo GetPortalAliasByPortalAliasID(int portalAliasId);
        PortalAliasCollection GetPortalAliases();
        IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId);
    }

    public class PortalAliasController : ServiceLocator<IPortalAliasController, PortalAliasController>, IPortalAliasController, IPortalAliasService
    {
        /// <summary>Adds an alias (-1 when the HTTP alias is taken); a new primary alias replaces the portal's old one.</summary>
        public int AddPortalAlias(PortalAliasInfo portalAlias)
        {
            lock (InMemorySite.Sync)
            {
                if (GetPortalAlias(portalAlias.HTTPAlias) != null)
                    return -1;
                if (portalAlias.IsPrimary)
                    foreach (var other in InMemorySite.PortalAliases.Where(a => a.PortalID == portalAlias.PortalID))
                        other.IsPrimary = false;
                portalAlias.PortalAliasID = InMemorySite.NextId();
                InMemorySite.PortalAliases.Add(portalAlias);
                return portalAlias.PortalAliasID;
            }
        }

        public PortalAliasInfo GetPortalAlias(string alias) =>
            alias == null ? null : InMemorySite.PortalAliases.ToList().FirstOrDefault(a =>
                string.Equals(a.HTTPAlias.TrimEnd('/'), alias.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));

        public PortalAliasInfo GetPortalAliasByPortalAliasID(int portalAliasId) =>
            InMemorySite.PortalAliases.ToList().FirstOrDefault(a => a.PortalAliasID == portalAliasId);

        public PortalAliasCollection GetPortalAliases()
        {
            var aliases = new PortalAliasCollection();
            foreach (var alias in InMemorySite.PortalAliases.ToList())
                aliases[alias.HTTPAlias] = alias;
            return aliases;
        }

        public IEnumerable<PortalAliasInfo> GetPortalAliasesByPortalId(int portalId) =>
            InMemorySite.PortalAliases.ToList().Where(a => a.PortalID == portalId);

        IPortalAliasInfo IPortalAliasService.GetPortalAlias(string alias) => GetPortalAlias(alias);

        IPortalAliasInfo IPortalAliasService.GetPortalAliasByPortalAliasId(int portalAliasId) => GetPortalAliasByPortalAliasID(portalAliasId);

        IDictionary<string, IPortalAliasInfo> IPortalAliasService.GetPortalAliases() =>
            GetPortalAliases().ToDictionary(a => a.Key, a => (IPortalAliasInfo)a.Value, StringComparer.OrdinalIgnoreCase);

        IEnumerable<IPortalAliasInfo> IPortalAliasService.GetPortalAliasesByPortalId(int portalId) => GetPortalAliasesByPortalId(portalId);
    }
}

namespace DotNetNuke.UI.Internals
{
    using DotNetNuke.Entities.Portals;

    /// <summary>The portal's favicon, kept as the "FavIcon" portal setting ("FileID=n").</summary>
    public class FavIcon
    {
        private readonly int portalId;

        public FavIcon(int portalId)
        {
            this.portalId = portalId;
        }

        public void Update(int fileId) => PortalController.UpdatePortalSetting(portalId, "FavIcon", "FileID=" + fileId, true);

        public string GetSettingPath() => PortalController.GetPortalSetting("FavIcon", portalId, "");
    }
}
