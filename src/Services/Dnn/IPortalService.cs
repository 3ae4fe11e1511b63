/*
 * Extends DNN's IPortalController with helpers for portal culture, settings, aliases, favicon,
 * domains and cache keys. Many members come in pairs, where one form takes an explicit portal ID,
 * tab ID, HttpContext, host or settings object and another takes fewer or no arguments.
 * PortalSettings can be obtained either as plain settings or with the portal's primary alias
 * applied, and a setting can be written with or without clearing the cache.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Abstractions.Portals;

namespace SelteRo.Common2.Services.Dnn
{
	public interface IPortalService: IPortalController
	{
        string GetPortalCultureCode(IPortalSettings portalSettings);

        string GetPortalCultureCode();

        PortalSettings GetPortalSettings(int portalId);
        PortalSettings GetPortalSettings(int portalId, int tabId);

        Dictionary<string, string> GetPortalSettingsDictionary(int portalId);

        bool GetPortalBooleanSetting(int portalId, string settingName, bool defaultValue);

        int GetEffectivePortalId(int portalId);
        
        Uri GetCurrentPortalAliasUri();

        Uri GetCurrentPortalAliasUri(bool useSSL);

        void UpdateFavicon(int portalId, int fileId);
        string GetFaviconRelativeUrl(int portalId);
        List<PortalDomainDetails> GetPortalDomains();
        string GetDnnEncryptedString(string settingName, int portalID, string passPhrase);

        /// <summary>
        /// These overloads take the same arguments as the two GetPortalSettings overloads above;
        /// they differ in the alias the returned settings carry.
        /// </summary>
        PortalSettings GetPortalSettingsWithPrimaryAlias(int portalId);
        PortalSettings GetPortalSettingsWithPrimaryAlias(int portalId, int tabId);

        /// <summary>
        /// The point of this method is to bump up the portal cache key and thus reset any environment variables that have this value as a key.
        /// </summary>
        void IncrementCrmVersion(int portalId);
        void UpdatePortalSetting(int portalID, string settingName, string settingValue, bool clearCache);

        void RefreshCurrentPortalSettings();
        PortalSettings GetCurrentPortal(HttpContext context);
        PortalSettings GetPortalEx(int portalId);
        PortalSettings GetPortal(int tabId, PortalAliasInfo portalAlias);

        string GetCurrentPortalAliasStr(HttpContext context);

        string SanitizePortalAlias(string portalAlias);
        string GetCurrentPortalAlias(int portalId);
        string GetDnnTabsCacheKey(int portalId);

        PortalAliasInfo GetCurrentPortalAliasInfo(int portalId);

        Uri GetOriginalUrl(HttpContext context);

        /// <summary>
        /// Resolves an alias from a host name and culture code rather than from an HttpContext,
        /// unlike the HttpContext overload below.
        /// </summary>
        PortalAliasInfo GetCurrentPortalAlias(string host, string cultureCode);

        string GetPortalCultureCode(PortalSettings portal);
        PortalAliasInfo GetCurrentPortalAlias(HttpContext context);

        PortalSettings GetCurrentPortal(string strAlias);
    }
}
