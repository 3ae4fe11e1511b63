/*
 * Contract for keeping template loaders per app and app-relative templates path, fetching template
 * definitions by id or as a dictionary, and rendering them.
 */
using SelteRo.Common;
using SelteRo.Common2.Templating;
using SelteRo.Common2.Templating.Containers;
using SelteRo.Common2.Templating.TemplateLoaders;
using System.Collections.Generic;

namespace SelteRo.Common2.Services.Ui
{
    public interface ITemplateService
    {
        void RegisterTemplateLoader(AppInfo appInfo, string appRelativeTemplatesPath, ITemplateLoader loader);

        ITemplateLoader GetTemplateLoader(AppInfo appInfo, string appRelativeTemplatesPath);

        TemplateDefinition GetTemplate(AppInfo appInfo, string appRelativeTemplatesPath, string templateId);

        IDictionary<string, TemplateDefinition> GetTemplates(AppInfo appInfo, string appRelativeTemplatesPath);

        /// <summary>
        /// Models must implement ITemplateModel, so each one can supply its data as XML.
        /// </summary>
        void Render<T>(AppInfo appInfo, IRenderContainer container, TemplateDefinition template, string viewName, T model) where T : ITemplateModel;
    }
}
