/*
 * Renders one template view with a model into a render container for an app.
 */
using SelteRo.Common;
using SelteRo.Common2.Templating.Containers;

namespace SelteRo.Common2.Templating.Engines
{
    public interface ITemplateEngine
    {
        void Render<T>(AppInfo app, IRenderContainer container, TemplateView view, T model) where T : ITemplateModel;
    }
}
