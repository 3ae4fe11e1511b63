/*
 * A template engine whose only Render method throws NotSupportedException on every call, whatever
 * the view or model.
 */
using SelteRo.Common2.Services.Ui;
using SelteRo.Common2.Templating.Containers;

namespace SelteRo.Common2.Templating.Engines
{
    public class HtmlEngine : ITemplateEngine
    {
        public void Render<T>(Common.AppInfo app, IRenderContainer container, TemplateView view, T model) where T : ITemplateModel
        {
            throw new System.NotSupportedException();
        }
    }
}
