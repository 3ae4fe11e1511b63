/*
 * Loads a template definition for an app from a path relative to that app.
 */
using SelteRo.Common;

namespace SelteRo.Common2.Templating.TemplateLoaders
{
    public interface ITemplateLoader
    {
        TemplateDefinition Load(AppInfo appInfo, string appRelativeTemplatePath);
    }
}
