/*
 * Renders a view by an XSL transform of the model's XML form, reading the stylesheet from the
 * template's folder path on disk. Two extension objects are registered under the namespaces
 * "sb:tokens" and "sb:html" for use in the stylesheet. The transformed output goes to the
 * container in one call.
 */
using System.Web.UI;
using System.Xml.Xsl;
using SelteRo.Common;
using SelteRo.Common2.Services.Ui;
using SelteRo.Common2.Templating.Containers;

namespace SelteRo.Common2.Templating.Engines
{
    public class XslEngine : ITemplateEngine
    {
        public void Render<T>(Common.AppInfo app, IRenderContainer container, TemplateView view, T model) where T : ITemplateModel
        {
            var   xslArguments = new XsltArgumentList();
            xslArguments.AddExtensionObject("sb:tokens", new XslTokens());
            xslArguments.AddExtensionObject("sb:html", new HtmlUtils());

            var xslPath    = view.TemplateDefinition.FolderPath + "\\" + view.TemplateFile;

            container.Render(XslSimpleTransform.Transform(model.ToXml(), xslPath, xslArguments));
        }
    }
}
