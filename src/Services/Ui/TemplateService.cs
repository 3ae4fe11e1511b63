/*
 * Finds, caches and renders templates stored as subfolders of an app's template directory.
 * GetTemplates scans each subfolder, loading it from its config file or else from a loader
 * registered for that directory. It caches the resulting id-to-definition map in the DNN cache,
 * which is invalidated when the folders, their files or the app's master cache key change.
 * GetTemplate looks up one entry in that map, and Render picks a view, registers its CSS and JS
 * includes with the container, then hands off to the view's engine.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using SelteRo.Common2.Templating;
using SelteRo.Common2.Templating.Containers;
using SelteRo.Common2.Templating.TemplateLoaders;
using DotNetNuke.Services.Cache;
using Common = SelteRo.Common;
using SelteRo.Common.Dnn;

namespace SelteRo.Common2.Services.Ui
{
    public class TemplateService : ITemplateService
    {
        /// <summary>
        /// This field is static, so loaders registered through any instance are seen by every
        /// TemplateService. Keys are the normalized absolute template directory.
        /// </summary>
        static ConcurrentDictionary<string, ITemplateLoader> _loaders = new ConcurrentDictionary<string, ITemplateLoader>();

        public void RegisterTemplateLoader(Common.AppInfo appInfo, string appRelativeTemplatesPath, ITemplateLoader loader)
        {
            // Example: BasePath "C:\site\app" with "/templates/" gives the key
            // "C:\site\app\templates". GetTemplateLoader builds its key the same way, so it finds
            // the loader.
            string dir = appInfo.BasePath + "\\" + appRelativeTemplatesPath.Replace('/', '\\').Trim('\\');
            _loaders[dir] = loader;
        }

        public ITemplateLoader GetTemplateLoader(Common.AppInfo appInfo, string appRelativeTemplatesPath)
        {
            string dir = appInfo.BasePath + "\\" + appRelativeTemplatesPath.Replace('/', '\\').Trim('\\');

            ITemplateLoader loader = null;
            // The result is null when no loader was registered for that directory.
            _loaders.TryGetValue(dir, out loader);

            return loader;
        }

        public TemplateDefinition GetTemplate(Common.AppInfo appInfo, string appRelativeTemplatesPath, string templateId)
        {
            var templates = GetTemplates(appInfo, appRelativeTemplatesPath);
            // The map ignores case, so "Card" and "card" find the same template. A folder that
            // neither source could load is stored with a null value, so looking it up also returns
            // null.
            return templates.ContainsKey(templateId) ? templates[templateId] : null;
        }

        public void Render<T>(Common.AppInfo appInfo, IRenderContainer container, TemplateDefinition template, string viewName, T model)
            where T : ITemplateModel
        {
            if (template.Views == null || template.Views.Count == 0)
                throw new Exception("No views defined for template " + template.Id);

            // A null or empty view name picks the first view. Otherwise the name must match
            // exactly, including case.
            var view = string.IsNullOrEmpty(viewName)
                ? template.Views[0]
                : template.Views.FirstOrDefault(x => string.Equals(x.Name, viewName));

            if (view == null)
                throw new Exception("Invalid view name " + viewName);

            // let's include the CSSes and JSes
            foreach (var css in view.CssIncludes)
            {
                // Each include is resolved against the template's URL before the container
                // registers it.
                css.Resolve(appInfo, template.Url);
                container.Include(css);
            }

            foreach (var js in view.JsIncludes)
            {
                js.Resolve(appInfo, template.Url);
                container.Include(js);
            }

            // RenderEngineImpl creates a new engine instance by reflection from the view's
            // RenderEngine type name on every access.
            view.RenderEngineImpl.Render(appInfo, container, view, model);
        }

        public IDictionary<string, TemplateDefinition> GetTemplates(Common.AppInfo appInfo, string appRelativeTemplatesPath)
        {
            // Cached per app base path and relative path, so two apps sharing the same relative
            // path keep separate cache entries.
            return DnnCache.GetOrCreate("SelteRo.Templates." + appInfo.BasePath + "." + appRelativeTemplatesPath, () =>
            {
                var cacheItem = new CacheItem<Dictionary<string, TemplateDefinition>>();
                var deps = new List<string>();

                cacheItem.Item = new Dictionary<string, TemplateDefinition>(StringComparer.OrdinalIgnoreCase);
                foreach (var dir in Directory.GetDirectories(Path.Combine(appInfo.BasePath, appRelativeTemplatesPath.Trim('/', '\\'))))
                {
                    // The folder's config file wins, and the registered loader is asked only when
                    // that load returns null.
                    var template = new LoadFromConfigFile().Load(appInfo, appRelativeTemplatesPath + "/" + Path.GetFileName(dir));

                    if (template == null)
                        template = GetTemplateLoader(appInfo, appRelativeTemplatesPath)?.Load(appInfo, appRelativeTemplatesPath + "/" + Path.GetFileName(dir));

                    // When both sources fail, the folder name becomes the key. A later folder with
                    // the same id overwrites the earlier entry.
                    var templateId = template?.Id ?? Path.GetFileName(dir);
                    cacheItem.Item[templateId] = template;
                    deps.Add(dir);
                    // Only files directly inside each folder become dependencies; files in nested
                    // folders are not added.
                    deps.AddRange(Directory.GetFiles(dir));
                }
                cacheItem.Deps = new DNNCacheDependency(deps.ToArray(), new[] { appInfo.MasterCacheKey });

                return cacheItem;
            }, false);
        }
    }
}
