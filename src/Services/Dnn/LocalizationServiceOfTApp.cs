/*
 * Builds an app's localized text from its resx files and caches it per app type, section, locale
 * and portal. Both public methods share one loader that reads up to six files in a fixed order of
 * growing specificity, so later files override earlier keys. GetLocalization keeps dotted names as
 * nested objects, while Localize builds a flat name-to-text map and looks up one key in it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Xml.XPath;
using SelteRo.Common.App;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Caching.Item;


namespace SelteRo.Common2.Services.Dnn
{
    [Obsolete("Use ILocalizationService instead. Marked in 1.18.")]
    public class LocalizationService<TApp> : DotNetNuke.Services.Localization.LocaleController, ILocalizationService<TApp> where TApp : class, IApp
    {
        private readonly ICacheService cacheService;

        public LocalizationService(ICacheService cacheService) 
        {
            this.cacheService = cacheService;
        }
        
        public ExpandoObject GetLocalization(string sectionName, string localeCode, int portalId)
        {
            // Key example: an app type named Shop, section View, locale de-DE and portal 2 give
            // Shop.View.de-DE.2.Hierarchy; the Flat suffix in Localize keeps the two shapes apart
            // in the cache.
            var cacheKey = string.Format("{0}.{1}.{2}.{3}.Hierarchy", typeof(TApp).Name, sectionName, localeCode, portalId);
            return cacheService.GetOrCreate<dynamic>(cacheKey, () =>
            {
                // Inside the factory given to the cache, the app comes from TApp's static Instance
                // property; its AppInfo supplies the base path and the master cache key.
                var app = typeof(TApp).GetProperty("Instance").GetValue(null, null) as TApp;
                var fileDeps = new List<string>();
                dynamic reply = GetLocalization(app, localeCode, sectionName, portalId, fileDeps, false);

                // The item's dependencies are every path the loader recorded, the resource folder
                // plus each file it found, along with the app's master cache key.
                return new CacheItem<dynamic>
                {
                    Item = reply,
                    Deps = new CacheDependency(fileDeps.ToArray(), new [] { app.AppInfo.MasterCacheKey })
                };
            });
        }

        public string Localize(string sectionName, string localeCode, int portalId, string key, string defaultText)
        {
            var cacheKey = string.Format("{0}.{1}.{2}.{3}.Flat", typeof(TApp).Name, sectionName, localeCode, portalId);
            var resource = cacheService.GetOrCreate(cacheKey, () =>
            {
                var app = typeof (TApp).GetProperty("Instance").GetValue(null, null) as TApp;
                var fileDeps = new List<string>();
                dynamic reply = GetLocalization(app, localeCode, sectionName, portalId, fileDeps, true);
                
                return new CacheItem<dynamic>
                {
                    Item = reply,
                    Deps = new CacheDependency(fileDeps.ToArray(), new [] { app.AppInfo.MasterCacheKey }),
                };
            })
            as IDictionary<string, object>;

            // A missing key gives defaultText; flat-map values are the resx strings themselves, so
            // the cast returns the text.
            if (resource.ContainsKey(key))
                return resource[key] as string;
            return defaultText;
        }

        private ExpandoObject GetLocalization(TApp app, string locale, string section, int portalId, IList<string> fileDeps, bool flat)
        {
            dynamic resources = new ExpandoObject();
            const string resPath = "App_LocalResources";
            var basePath = Path.Combine(app.AppInfo.BasePath, resPath);
            // The folder is recorded before any file, even when none of the six files exists.
            fileDeps.Add(basePath);

            // Each file writes over keys set by the ones before it; with locale fr and portal 0, a
            // key in View.Portal-0.fr.resx wins over the same key in View.resx.
            AppendResourceFile(resources, Path.Combine(basePath, $"{section}.resx"), fileDeps, flat);
            AppendResourceFile(resources, Path.Combine(basePath, $"{section}.{locale}.resx"), fileDeps, flat);
            AppendResourceFile(resources, Path.Combine(basePath, $"{section}.Host.resx"), fileDeps, flat);
            AppendResourceFile(resources, Path.Combine(basePath, $"{section}.Host.{locale}.resx"), fileDeps, flat);
            AppendResourceFile(resources, Path.Combine(basePath, $"{section}.Portal-{portalId}.resx"), fileDeps, flat);
            AppendResourceFile(resources, Path.Combine(basePath, $"{section}.Portal-{portalId}.{locale}.resx"), fileDeps, flat);

            return resources;
        }

        private void AppendResourceFile(ExpandoObject resources, string resourceFile, ICollection<string> fileDeps, bool flat)
        {
            // Missing files are skipped and not recorded as dependencies.
            if (!File.Exists(resourceFile))
                return;

            fileDeps.Add(resourceFile);
            var resxDoc = new XPathDocument(resourceFile);
            // Each data element under root is one entry keyed by its name attribute; one without a
            // value child adds nothing.
            foreach (XPathNavigator node in resxDoc.CreateNavigator().Select("root/data"))
            {
                if (node.NodeType == XPathNodeType.Comment) 
                    continue;

                var valueNode = node.SelectSingleNode("value");
                if (valueNode == null) 
                    continue;

                // Flat mode stores the full dotted name as one key; otherwise AppendEntry splits
                // it into nested objects.
                if (flat)
                    ((IDictionary<string, object>)resources)[node.GetAttribute("name", string.Empty)] = valueNode.Value;
                else
                    AppendEntry(resources, node.GetAttribute("name", string.Empty), valueNode.Value);
            }
        }

        /// <summary>
        /// Splits dotted names into nested objects; "A.B" gives A → {B}. If A already held plain
        /// text, that text moves to A._Value, and plain text for an A that already has nested
        /// entries goes to A._Value.
        /// </summary>
        private void AppendEntry(ExpandoObject baseNode, string name, string value)
        {
            var pieces = name.Split('.');
            var nodeDict = (IDictionary<string, object>) baseNode;
            // A single-piece name ends the recursion; an existing nested node is kept whole so its
            // children survive.
            if (pieces.Length == 1 && nodeDict.TryGetValue(pieces[0], out var existing) && existing is IDictionary<string, object> existingNode)
                existingNode["_Value"] = value;
            else if (pieces.Length == 1)
                nodeDict[pieces[0]] = value;
            else
            {
                // Example: Menu = Open, then Menu.Save = Save gives Menu → {_Value: Open, Save:
                // Save}; a later Menu.Save overwrites only that child.
                if (!nodeDict.ContainsKey(pieces[0]) || !(nodeDict[pieces[0]] is IDictionary<string, object>))
                {
                    // value contains both a subelement(s) and value
                    var existingValue = nodeDict.ContainsKey(pieces[0]) ? nodeDict[pieces[0]] : null;
                    nodeDict[pieces[0]] = new ExpandoObject();
                    if(existingValue != null)
                        (nodeDict[pieces[0]] as IDictionary<string, object>).Add("_Value", existingValue);
                    
                }
                AppendEntry(nodeDict[pieces[0]] as ExpandoObject, string.Join(".", pieces.Skip(1).ToArray()), value);
            }
        }
    }
}
