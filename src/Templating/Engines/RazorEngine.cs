/*
 * Renders a view with DNN's Razor engine, loading the file from the template URL plus the view's
 * template file name. The output is collected in full and passed to the container in one Render
 * call.
 */
using System.IO;
using System.Web.UI;
using SelteRo.Common;
using SelteRo.Common2.Services.Ui;
using SelteRo.Common2.Templating.Containers;

namespace SelteRo.Common2.Templating.Engines
{
    public class RazorEngine : ITemplateEngine
    {
        public void Render<T>(Common.AppInfo appInfo, IRenderContainer container, TemplateView view, T model) where T : ITemplateModel
        {
            var dnnRazorEngine = new DotNetNuke.Web.Razor.RazorEngine($"{view.TemplateDefinition.Url}/{view.TemplateFile}", null, null);

            var sw = new StringWriter();
            dnnRazorEngine.Render(sw, model);

            container.Render(sw.ToString());
        }
    }
}
