using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelteRo.Common.Extensions;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Caching.Item;
using PlantAnApp.Lib.Helpers.Types.Extensions;
using DotNetNuke.Abstractions.Portals;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Content;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Framework;
using DotNetNuke.UI.Internals;

namespace SelteRo.Common2.Services.Dnn
{
    public class PortalService : PortalController, IPortalService
    {
        #region Private Members

        private readonly IHttpRuntimeService httpRuntimeService;
        private readonly IPortalAliasServiceWrapper portalAliasService;
        private readonly ICacheService cacheService;
        private readonly IoCInject<IHttpContextService> httpContextService;

        #endregion

        /// <summary>
        /// Only three of the dependencies are taken here; httpContextService is not set in this
        /// constructor.
        /// </summary>
        public PortalService(IHttpRuntimeService httpRuntimeService,
            IPortalAliasServiceWrapper portalAliasService, ICacheService cacheService)
        {
            this.httpRuntimeService = httpRuntimeService;
            this.portalAliasService = portalAliasService;
            this.cacheService = cacheService;
        }

        public string GetPortalCultureCode(IPortalSettings portalSettings)
        {
            // Returns "" when neither the alias nor the portal has a culture code; otherwise the
            // code is lowercased, with the alias taking precedence.
            string lng = "";
            string ccode = portalSettings.GetPortalAlias()?.CultureCode;
            if (!string.IsNullOrEmpty(ccode)) lng = ccode.ToLower();
            else
            {
                if (!string.IsNullOrEmpty(portalSettings.CultureCode)) lng = portalSettings.CultureCode.ToLower();
            }

            return lng;
        }

        /// <summary>
        /// Starts from DNN's current settings and switches to another alias only when the request
        /// names one through _aliasid or _alias.
        /// </summary>
        public PortalSettings GetCurrentPortalSettings()
        {
            var portalSettings = ServiceLocator<IPortalController, PortalController>.Instance.GetCurrentSettings();

            // Because && binds tighter than ||, this returns the default settings when there is no
            // HTTP context, or when both _alias and _aliasid are empty.
            if (httpContextService.InstanceOrDefault == null || string.IsNullOrEmpty(httpContextService.Instance.Request.QueryString["_alias"]) &&
                string.IsNullOrEmpty(httpContextService.Instance.Request.QueryString["_aliasid"]))
            {
                return portalSettings as PortalSettings;
            }

            IPortalAliasInfo aliasInfo;

            // A numeric _aliasid wins; otherwise the _alias text is looked up, so an unparsable
            // _aliasid falls back to _alias.
            if (int.TryParse(httpContextService.Instance.Request.QueryString["_aliasid"], out int aliasid))
            {
                aliasInfo =
                    portalAliasService.GetPortalAliasByPortalAliasId(aliasid);
            }
            else
            {
                aliasInfo = portalAliasService.GetPortalAlias(httpContextService.Instance.Request.QueryString["_alias"]);
            }

            // An unknown alias, or one equal to the current alias, keeps the existing settings
            // object instead of building a new one.
            if (aliasInfo == null || portalSettings.GetPortalAlias().PortalAliasId == aliasInfo.PortalAliasId) return portalSettings as PortalSettings;

            // The new settings carry tab id -1, so no active tab is chosen for the overriding
            // alias.
            return new PortalSettings(-1, aliasInfo as PortalAliasInfo);
        }

        public Uri GetCurrentPortalAliasUri()
        {
            var portal = GetCurrentPortalSettings();
            var alias = portal.GetPortalAlias().HttpAlias;

            // https is used only when SSL is enabled and the active tab is secure; with no active
            // tab the null-coalescing default counts it as secure.
            if (portal.SSLEnabled)
                if (portal.ActiveTab?.IsSecure ?? true)
                    return new Uri("https://" + alias);
            return new Uri("http://" + alias);
        }

        public Uri GetCurrentPortalAliasUri(bool useSSL)
        {
            var portal = GetCurrentPortalSettings();
            var alias = portal.GetPortalAlias().HttpAlias;
            return new Uri("http" + (useSSL ? "s" : "") + "://" + alias);
        }

        /// <summary>
        /// Reduces an alias to its domain part, keeping the application virtual path when the alias
        /// lies under it.
        /// </summary>
        private PortalDomainDetails GetHost(IPortalAliasInfo alias)
        {
            var httpAlias = alias.HttpAlias;
            var index = httpAlias.IndexOf('/');
            // An alias without '/' is already a bare domain and is used unchanged.
            if (index == -1)
            {
                return new PortalDomainDetails
                {
                    AliasInfo = alias,
                    Domain = httpAlias
                };
            }

            var appPath = httpRuntimeService.AppDomainAppVirtualPath;
            // Example: alias "myhost/app/child" with app path "/app": "/app/child" starts with
            // "/app", so Domain becomes "myhost/app". With app path "/" this branch is skipped and
            // Domain is "myhost".
            if (appPath != "/" && httpAlias.Substring(httpAlias.IndexOf('/'))
                    .StartsWith(appPath, StringComparison.OrdinalIgnoreCase))
            {
                return new PortalDomainDetails
                {
                    AliasInfo = alias,
                    Domain = httpAlias.Substring(0, httpAlias.IndexOf(appPath, StringComparison.OrdinalIgnoreCase) + appPath.Length)
                };
            }
            return new PortalDomainDetails
            {
                AliasInfo = alias,
                Domain = httpAlias.Substring(0, httpAlias.IndexOf('/'))
            };
        }

        public PortalSettings GetPortalSettingsWithPrimaryAlias(int portalId, int tabId)
        {
            var portalAlias =
                portalAliasService.GetPortalPrimaryAlias(portalId);
            return new PortalSettings(tabId, portalAlias as PortalAliasInfo);
        }


        /// <summary>
        /// Builds settings from the portal id alone; no alias is resolved here.
        /// </summary>
        public PortalSettings GetPortalSettings(int portalId)
        {
            return new PortalSettings(portalId);
        }

        /// <summary>
        /// Reads DNN's current settings directly, so the _alias and _aliasid overrides of
        /// GetCurrentPortalSettings are not applied.
        /// </summary>
        public string GetPortalCultureCode()
        {
            return GetPortalCultureCode(
                DotNetNuke.Framework.ServiceLocator<IPortalController, PortalController>.Instance.
                    GetCurrentSettings());
        }

        public PortalSettings GetPortalSettings(int portalId, int tabId)
        {
            return new PortalSettings(tabId, portalId);
        }
        public bool GetPortalBooleanSetting(int portalId, string settingName, bool defaultValue)
        {
            return GetPortalSettingAsBoolean(settingName, portalId, defaultValue);
        }

        public void UpdateFavicon(int portalId, int fileId)
        {
            var favicon = new FavIcon(portalId);
            favicon.Update(fileId);
        }

        public string GetFaviconRelativeUrl(int portalId)
        {
            var favicon = new FavIcon(portalId);
            return favicon.GetSettingPath();
        }

        /// <summary>
        /// Maps every alias known to the alias service to its domain through GetHost, one entry per
        /// alias.
        /// </summary>
        public List<PortalDomainDetails> GetPortalDomains()
        {
            return
                portalAliasService.GetPortalAliases().Values.Cast<PortalAliasInfo>()
                    .Select(GetHost)
                    .ToList();
        }

        public string GetDnnEncryptedString(string settingName, int portalID, string passPhrase)
        {
            return GetEncryptedString(settingName, portalID, passPhrase);
        }

        public PortalSettings GetPortalSettingsWithPrimaryAlias(int portalId)
        {
            // Null.NullInteger leaves the settings without a specific tab.
            return GetPortalSettingsWithPrimaryAlias(portalId, Null.NullInteger);
        }
        public Dictionary<string, string> GetPortalSettingsDictionary(int portalId)
        {
            return base.GetPortalSettings(portalId);
        }

        public int GetEffectivePortalId(int portalId)
        {
            return PortalController.GetEffectivePortalId(portalId);
        }

        public void IncrementCrmVersion(int portalId)
        {
            PortalController.IncrementCrmVersion(portalId);
        }

        public void UpdatePortalSetting(int portalID, string settingName, string settingValue, bool clearCache)
        {
            PortalController.UpdatePortalSetting(portalID, settingName, settingValue, clearCache);
        }

        /// <summary>
        /// Replaces the per-request settings in Items["PortalSettings"], which GetCachedAlias and
        /// GetCurrentPortalAliasStr read later in the same request.
        /// </summary>
        public void RefreshCurrentPortalSettings()
        {
            var settings = GetCurrentPortalSettings();
            httpContextService.Instance.Items["PortalSettings"] = new PortalSettings(settings.ActiveTab.TabID, settings.PortalAlias);
        }

        #region IPortalControllerEx Members

        /// <summary>
        /// Returns null for negative ids. For an existing portal it uses its primary alias, or its
        /// first alias, and its home tab. For an unknown portal the alias is null, so GetPortal
        /// throws ArgumentNullException.
        /// </summary>
        public PortalSettings GetPortalEx(int portalId)
        {
            if (portalId < 0) return null; // Host tenant

            var portalAlias = GetPortalAlias(portalId);
            var portal = ServiceLocator<IPortalController, PortalController>.Instance.GetPortal(portalId);

            return GetPortal(portal?.HomeTabId ?? Null.NullInteger, portalAlias);
        }

        /// <summary>
        /// Prefers the alias flagged IsPrimary and otherwise takes the first alias listed for the
        /// portal.
        /// </summary>
        private PortalAliasInfo GetPortalAlias(int portalId)
        {
            if (portalId < 0) return null; // Host tenant

            var portal = ServiceLocator<IPortalController, PortalController>.Instance.GetPortal(portalId);
            if (portal != null)
            {
                var aliases = PortalAliasController.Instance.GetPortalAliasesByPortalId(portalId);
                return aliases.FirstOrDefault(alias => alias.IsPrimary) ?? aliases.First();
            }
            return null;
        }

        /// <summary>
        /// Reads the portal by the alias's PortalID and opens it on the portal's home tab.
        /// </summary>
        private PortalSettings GetPortal(PortalAliasInfo portalAlias)
        {
            var portal = ServiceLocator<IPortalController, PortalController>.Instance.GetPortal(
                portalAlias.PortalID);
            return GetPortal(portal.HomeTabId, portalAlias);
        }

        /// <summary>
        /// Reuses the request's stored settings when they match any _aliasid; otherwise resolves
        /// the alias and throws if none is found, putting the request URL in the message.
        /// </summary>
        public PortalSettings GetCurrentPortal(HttpContext context)
        {
            if (context == null) return null;

            // Return cached if possible
            var cached = GetCachedAlias(context);
            if (cached != null) return cached;

            var portalAlias = GetCurrentPortalAlias(context);
            if (portalAlias == null)
                throw new Exception("Unknown portal alias. Context URL: " + context.Request.Url.ToString());

            var tabId = -1;
            // A missing tabid keeps -1; an unparsable one sets tabId to 0 inside TryParse, so it
            // is reset to -1 here.
            if (!string.IsNullOrEmpty(context.Request.QueryString["tabid"]) && !int.TryParse(context.Request.QueryString["tabid"], out tabId))
                tabId = -1;

            return GetPortal(tabId, portalAlias);
        }

        public PortalSettings GetPortal(int tabId, PortalAliasInfo portalAlias)
        {
            if (portalAlias == null)
            {
                throw new ArgumentNullException("portalAlias");
            }
            // Outside a web request, fresh settings are always built.
            if (HttpContext.Current == null)
                return new PortalSettings(tabId, portalAlias);

            string cacheKey = BuildCacheKey(tabId, portalAlias.PortalID, portalAlias.CultureCode);
            // Settings stored in Items under the key from BuildCacheKey are returned as they are;
            // otherwise a new object is built and not stored.
            if (!HttpContext.Current.Items.Contains(cacheKey))
                return new PortalSettings(tabId, portalAlias);

            return HttpContext.Current.Items[cacheKey] as PortalSettings;
        }

        private string BuildCacheKey(int tabId, int portalId, string cultureCode)
        {
            // Example: portal 0, culture "en-us", tab 55 gives
            // "SelteRo_PortalSettings:0:en-us:55"; a null culture leaves that segment empty.
            return string.Format("SelteRo_PortalSettings:{0}:{1}:{2}", portalId, cultureCode, tabId);
        }

        /// <summary>
        /// Tries, in order, the alias named by _aliasid, the raw "alias" query value, the alias of
        /// the stored PortalSettings, and finally full alias resolution. Every source except the
        /// raw "alias" value is sanitized against the original URL.
        /// </summary>
        public string GetCurrentPortalAliasStr(HttpContext context)
        {
            if (context == null) throw new NullReferenceException("context was null");
            if (context.Request == null) throw new NullReferenceException("context.Request was null");
            if (context.Request.QueryString == null)
                throw new NullReferenceException("context.Request.QueryString was null");

            if (context.Request.QueryString["_aliasid"] != null)
            {
                var strAlias = GetCurrentPortalAlias(context)?.HTTPAlias;

                // A trailing '?' can come from the substring taken out of the URL text and is
                // trimmed.
                return SanitizePortalAlias(GetOriginalUrl(context), strAlias)?.TrimEnd('?');
            }

            if (context.Request.QueryString["alias"] != null)
                return context.Request.QueryString["alias"];

            if (context.Items == null) throw new NullReferenceException("context.Items was null");

            if (context.Items.Contains("PortalSettings"))
            {
                // A PortalSettings entry of any other type is treated as an error instead of being
                // skipped.
                if (!(context.Items["PortalSettings"] is PortalSettings))
                    throw new ArgumentException("context.Items[\"PortalSettings\"] was not of type PortalSettings");

                var portalAlias = (context.Items["PortalSettings"] as PortalSettings).GetPortalAlias();
                if (portalAlias != null) return SanitizePortalAlias(portalAlias.HttpAlias);
            }

            var currentAlias = GetCurrentPortalAlias(context);

            return SanitizePortalAlias(GetOriginalUrl(context), currentAlias != null ? currentAlias.HttpAlias : null)?.TrimEnd('?');
        }

        public string SanitizePortalAlias(string portalAlias)
        {
            // GetOriginalUrl throws ArgumentNullException when HttpContext.Current is null, so
            // this overload needs a request unless the alias is empty.
            if (string.IsNullOrEmpty(portalAlias)) return "";

            return SanitizePortalAlias(GetOriginalUrl(HttpContext.Current), portalAlias);
        }

        /// <summary>
        /// Caches the resolved alias per request and per portal in HttpContext.Items; a null result
        /// is not stored, so it is resolved again on the next call.
        /// </summary>
        public string GetCurrentPortalAlias(int portalId)
        {
            var cacheKey = "SelteRo.Common.PortalAliasInfo.Current" + portalId;
            IPortalAliasInfo currentPortalAlias;

            if (HttpContext.Current != null && HttpContext.Current.Items[cacheKey] != null)
            {
                currentPortalAlias = HttpContext.Current.Items[cacheKey] as IPortalAliasInfo;
            }
            else
            {
                currentPortalAlias = GetCurrentPortalAliasInfo(portalId);
                if (currentPortalAlias != null && HttpContext.Current != null)
                {
                    HttpContext.Current.Items[cacheKey] = currentPortalAlias;
                }
            }

            return currentPortalAlias?.HttpAlias;
        }

        public PortalAliasInfo GetCurrentPortalAliasInfo(int portalId)
        {
            // Extracted from PortalAliasController.Instance. This is
            // because we needed to add www. in front of there.
            var portalAliases = PortalAliasController.Instance.GetPortalAliasesByPortalId(portalId);

            // Without a request there is no host to match, so the first alias of the portal, or
            // null, is returned.
            if (HttpContext.Current == null) return portalAliases.FirstOrDefault();

            var request = HttpContext.Current.Request;
            var host = request.Url.Host;
            // A non-default port becomes part of the host, for example "myhost:8080", because
            // aliases that use such ports include it.
            if (!request.Url.IsDefaultPort) host = host + ":" + request.Url.Port;

            var alias = GetAliasInfo(host, portalAliases);
            if (alias != null) return alias as PortalAliasInfo;

            // If Portal was accessed by prefixing www., try again without it
            if (host.IndexOf("www", System.StringComparison.Ordinal) == 0)
            {
                host = host.Substring("www.".Length);
                alias = GetAliasInfo(host, portalAliases);
                if (alias != null)
                {
                    // A copy: the stored alias is shared by every request.
                    alias = new PortalAliasInfo((PortalAliasInfo)alias) { HTTPAlias = "www." + alias.HttpAlias };
                    return alias as PortalAliasInfo;
                }
            }
            // When nothing matches the request host, the first alias of the portal is used, or
            // null if it has none.
            return portalAliases.FirstOrDefault();
        }

        public Uri GetOriginalUrl(HttpContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("Invalid HTTP Context to get original URL from.");
            }

            // A query of the form "?404;<url>" carries the requested address after its first five
            // characters, and that address is returned in place of the request URL.
            if (context.Request.Url.Query.IndexOf("?404;", StringComparison.Ordinal) == 0)
            {
                return new Uri(context.Request.Url.Query.Substring(5), UriKind.RelativeOrAbsolute);
            }

            // A URL stored under "UrlRewrite:OriginalUrl" takes precedence over the request URL.
            if (context.Items["UrlRewrite:OriginalUrl"] == null)
            {
                return context.Request.Url;
            }

            return new Uri(context.Items["UrlRewrite:OriginalUrl"] as string);
        }

        private PortalAliasInfo GetCurrentPortalAlias(string host, int port, string absolutePath)
        {
            return GetCurrentPortalAlias(host, port, absolutePath, "");
        }

        /// <summary>
        /// Finds the longest matching alias, then, if a culture is given, looks for a deeper alias
        /// ending in that culture. Example: host "myhost", alias "myhost/shop", culture "de-DE":
        /// aliasUrl "/shop" becomes "/shop/de-de", and the alias for "myhost/shop/de-de" is used
        /// only if it belongs to the same portal.
        /// </summary>
        private PortalAliasInfo GetCurrentPortalAlias(string host, int port, string absolutePath, string cultureCode)
        {
            var alias = GetCurrentPortalAliasInternal(host, port, absolutePath);
            if (!string.IsNullOrWhiteSpace(cultureCode))
            {
                // Check if a culture-code alias is implemented
                if (alias != null)
                {
                    var aliasUrl = alias.HttpAlias.TrimEnd('/');
                    if (aliasUrl.StartsWith(host, StringComparison.OrdinalIgnoreCase)) aliasUrl = aliasUrl.Substring(host.Length);

                    // Add culture code specifically
                    if (!aliasUrl.EndsWith("/" + cultureCode, StringComparison.OrdinalIgnoreCase))
                        aliasUrl += "/" + cultureCode.ToLower();

                    var cultureAlias = GetCurrentPortalAliasInternal(host, port, aliasUrl);
                    if (cultureAlias != null && cultureAlias.PortalId == alias.PortalId)
                        alias = cultureAlias;
                }
            }
            return alias;
        }

        private PortalAliasInfo GetCurrentPortalAliasInternal(string host, int port, string absolutePath)
        {
            // Ports 80 and 443 are left out of the key because aliases are stored without them.
            var key = host + (port == 80 || port == 443 ? "" : ":" + port) +
                             absolutePath;
            var lookup = GetAliasLookup();
            // Drops one trailing path segment per pass until a key matches. Example:
            // "myhost:8080/shop/items/5" → "myhost:8080/shop/items" → "myhost:8080/shop" →
            // "myhost:8080"; if that too is absent, no '/' remains and the result is null.
            while (!lookup.ContainsKey(key))
            {
                var lastIndex = key.LastIndexOf('/');
                if (lastIndex == -1)
                    break;

                key = key.Substring(0, lastIndex);
            }

            return lookup.ContainsKey(key) ? lookup[key] : null;
        }

        /// <summary>
        /// Built once from every alias and kept in cacheService under a fixed key, so aliases added
        /// later appear only when that entry is rebuilt.
        /// </summary>
        private Dictionary<string, PortalAliasInfo> GetAliasLookup()
        {
            var cacheKey = "DNN_SelteRo.Common.PortalControllerEx_AliasLookup";
            return cacheService.GetOrCreate(
                cacheKey,
                () =>
                {
                    var item = new CacheItem<Dictionary<string, PortalAliasInfo>>();
                    var dict = new Dictionary<string, PortalAliasInfo>(StringComparer.OrdinalIgnoreCase);
                    foreach (IPortalAliasInfo alias in PortalAliasController.Instance.GetPortalAliases().Values)
                    {
                        // Keys have trailing '/' removed to match the keys built in
                        // GetCurrentPortalAliasInternal, and they compare case-insensitively.
                        dict[alias.HttpAlias.TrimEnd('/')] = alias as PortalAliasInfo;
                        var aliasWithWww = alias.HttpAlias.StartsWith("www.", StringComparison.OrdinalIgnoreCase)
                            ? alias.HttpAlias.Substring(4).TrimEnd('/')
                            : "www." + alias.HttpAlias.TrimEnd('/');

                        // The toggled form is only added when free, and real aliases overwrite
                        // unconditionally, so a real alias always wins over a toggled one.
                        if (!dict.ContainsKey(aliasWithWww)) dict[aliasWithWww] = alias as PortalAliasInfo;
                    }
                    item.Item = dict;
                    return item;
                });
        }

        private PortalAliasInfo GetCurrentPortalAlias(string host)
        {
            return GetCurrentPortalAlias(host, "");
        }

        /// <summary>
        /// Splits "host:port/segment" into its parts. Example: "myhost:8080/shop" gives host
        /// "myhost", port 8080 and path "/shop". "myhost/shop" has no ':' and stays the host with
        /// path "/", and the lookup trims its key to "myhost/shop". A port part with more than one
        /// '/' fails to parse, so port 80 and path "/" are used.
        /// </summary>
        public PortalAliasInfo GetCurrentPortalAlias(string host, string cultureCode)
        {
            string port = "80";
            string absolutePath = "/";
            string[] info = host.Split(':');
            if (info.Length == 2)
            {
                host = info[0];
                port = info[1];
                string[] portAndPath = port.Split('/');
                if (portAndPath.Length == 2)
                {
                    port = portAndPath[0];
                    absolutePath = "/" + portAndPath[1];
                }
            }
            if (!int.TryParse(port, out int iPort)) iPort = 80;
            return GetCurrentPortalAlias(host, iPort, absolutePath, cultureCode);
        }

        #region Private Methods

        /// <summary>
        /// Order of sources: stored request settings, _aliasid or alias query values, a portalid
        /// query value, then host and path of the URL.
        /// </summary>
        public PortalAliasInfo GetCurrentPortalAlias(HttpContext context)
        {
            if (context == null) return null;

            // If we already have current alias ...
            var cachedAlias = GetCachedAlias(context);
            if (cachedAlias != null)
            {
                // ... return it
                if (cachedAlias.PortalAlias != null)
                    return cachedAlias.PortalAlias;

                // ... create first one
                var portalId = cachedAlias.PortalId;
                var aliases = PortalAliasController.Instance.GetPortalAliasesByPortalId(portalId);
                // Stored settings without an alias fall back to the first alias of their portal.
                if (aliases != null) return aliases.First();
            }

            // * Try getting it from PORTALALIASID parameter

            // Try using _aliasid (DNN 5.2) - do not remove alias, as we're accessing a specific alias
            // Unless _aliasid is same as current one, then we don't know if redirect was needed

            // Non-existing alias ids will return just alias string, so we'll get to clear alias step
            string alias = context.Request.QueryString["_aliasid"] ?? context.Request.QueryString["alias"];
            // A numeric value is taken as an alias id, even when it came from the "alias"
            // parameter.
            if (int.TryParse(alias, out int aliasid))
            {
                return PortalAliasController.Instance.GetPortalAliasByPortalAliasID(aliasid);
            }

            // Sometimes only alias is passed (without aliasid)
            if (!string.IsNullOrEmpty(alias)) return GetCurrentPortalAlias(alias);

            var nCurrentPortalId = -1;
            // The portalid key is matched case-insensitively, and blank keys are skipped first.
            var portalKey = context.Request.QueryString.AllKeys.Where(key => !key.IsNullOrWhitespace()).FirstOrDefault(key => key.Equals("portalid", StringComparison.OrdinalIgnoreCase));
            if (portalKey != null)
            {
                if (!int.TryParse(context.Request.QueryString[portalKey], out nCurrentPortalId)) nCurrentPortalId = -1;
                var portalAlias = GetPortalAlias(nCurrentPortalId);
                if (portalAlias != null) return portalAlias;
            }

            // * Try getting it from Url.Host and Url.AbsolutePath (get correct one with longest path)
            // We don't need to know anything about portalid, which is the beauty and intended use of this method
            var url = context.Request.RawUrl;
            // The query string is cut off so only the path takes part in the longest-prefix match.
            if (url.IndexOf('?') != -1)
                url = url.Substring(0, url.IndexOf('?'));

            return GetCurrentPortalAlias(context.Request.Url.Host, context.Request.Url.Port, url);
        }

        private PortalSettings GetCachedAlias(HttpContext context)
        {
            if (context.Items.Contains("PortalSettings"))
            {
                var cachedPortalSettings = context.Items["PortalSettings"] as PortalSettings;
                // Stored settings are reused only when the request names no _aliasid, or names the
                // stored alias's own id.
                if (context.Request.QueryString["_aliasid"] == null ||
                    context.Request.QueryString["_aliasid"].Equals(cachedPortalSettings.GetPortalAlias().PortalAliasId.ToString(), StringComparison.OrdinalIgnoreCase))
                    return cachedPortalSettings;
            }
            return null;
        }

        private string SanitizePortalAlias(Uri currentUrl, string portalAlias)
        {
            if (string.IsNullOrEmpty(portalAlias)) return "";

            // Get only portion present in current url so we match exactly what user typed
            var index = currentUrl.ToString().IndexOf(portalAlias, StringComparison.OrdinalIgnoreCase);
            // An alias that does not appear in the URL is returned unchanged, with no www
            // adjustment.
            if (index == -1) return portalAlias;

            portalAlias = currentUrl.ToString().Substring(index, portalAlias.Length);

            if (currentUrl.Host.IndexOf("www.", StringComparison.OrdinalIgnoreCase) == 0 &&
                portalAlias.IndexOf("www.", StringComparison.OrdinalIgnoreCase) != 0) return "www." + portalAlias;

            if (currentUrl.Host.IndexOf("www.", StringComparison.OrdinalIgnoreCase) == -1 &&
                portalAlias.IndexOf("www.", StringComparison.OrdinalIgnoreCase) == 0)
                return portalAlias.Substring("www.".Length);

            return portalAlias;
        }

        /// <summary>
        /// Returns the first alias that begins with the host and either equals it or continues with
        /// the first path segment of the raw URL.
        /// </summary>
        private IPortalAliasInfo GetAliasInfo(string host, IEnumerable aliases)
        {
            var request = HttpContext.Current.Request;

            foreach (IPortalAliasInfo alias in aliases)
            {
                if (alias.HttpAlias.IndexOf(host, StringComparison.OrdinalIgnoreCase) != 0) continue;

                if (alias.HttpAlias.Equals(host, StringComparison.OrdinalIgnoreCase)) return alias;

                var absolutePath = request.RawUrl;

                // A path with no second '/', such as "/shop", has no complete first segment, so
                // only exact host matches count for it.
                if (absolutePath.IndexOf('/', 1) < 0) continue;

                // Example: host "myhost" and raw URL "/shop/page" give "/shop", which matches the
                // alias "myhost/shop".
                var redirectionUrl = absolutePath.Substring(0, absolutePath.IndexOf('/', 1));
                // Requests under /DesktopModules are not taken as naming a child alias.
                if (redirectionUrl.Equals("/DesktopModules", StringComparison.OrdinalIgnoreCase)) continue;

                var httpAlias = host + redirectionUrl;
                if (alias.HttpAlias.IndexOf(httpAlias, StringComparison.OrdinalIgnoreCase) == 0) return alias;
            }
            return null;
        }

        #endregion

        #endregion

        #region IPortalService Members

        /// <summary>
        /// Probes three key forms in order and returns the first one whose cached value is
        /// non-null, or null when none of them is set.
        /// </summary>
        public string GetDnnTabsCacheKey(int portalId)
        {
            string retval = null;
            if (cacheService.GetOrCreate<object>("Tabs" + portalId, () => null) != null)
                retval = "Tabs" + portalId;

            else if (cacheService.GetOrCreate<object>("DNN_Tab_Tabs" + portalId, () => null) != null)
                retval = "DNN_Tab_Tabs" + portalId;

            else if (cacheService.GetOrCreate<object>("DNN_Tabs" + portalId, () => null) != null)
                retval = "DNN_Tabs" + portalId;

            return retval;
        }

        public string GetPortalCultureCode(PortalSettings portal)
        {
            string lng = "";
            // Same rule as the IPortalSettings overload, but reads the PortalAlias property
            // directly.
            string ccode = portal.PortalAlias?.CultureCode;
            if (!string.IsNullOrEmpty(ccode)) lng = ccode.ToLower();
            else
            {
                if (!string.IsNullOrEmpty(portal.CultureCode)) lng = portal.CultureCode.ToLower();
            }

            return lng;
        }

        /// <summary>
        /// Returns null when the string names no known alias; otherwise opens that alias's portal
        /// on its home tab.
        /// </summary>
        public PortalSettings GetCurrentPortal(string strAlias)
        {
            var portalAlias = GetCurrentPortalAlias(strAlias);
            return portalAlias == null ? null : GetPortal(portalAlias);
        }

        #endregion
    }

    /// <summary>
    /// Pairs an alias with the domain part derived from it by GetHost.
    /// </summary>
    public class PortalDomainDetails
    {
        public IPortalAliasInfo AliasInfo { get; set; }

        public string Domain { get; set; }
    }

    public static class ISameAppTenantServiceExtensions
    {
        public static IPortalSettings GetPortalSettings(this global::PlantAnApp.Tenancy.Services.ISameAppTenantService service, global::PlantAnApp.Tenancy.Models.ISameAppTenant tenant)
        {
            // Throws ArgumentException when the tenant object returned is null or does not
            // implement IPortalSettings.
            return service.GetInternalTenantObject(tenant) as IPortalSettings ?? throw new ArgumentException("Expected an object of type IPortalSettings to be returned by GetInternalTenantObject.");
        }
    }
}
