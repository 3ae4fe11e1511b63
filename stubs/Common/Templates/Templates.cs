// Stand-in for the maker's template helpers (SelteRo.Common.ReflectionUtil, XslSimpleTransform, XslTokens, HtmlUtils, ClientResManager, SelteRo.Common.Templates.UiLibraryEnum).
using System;
using System.IO;
using System.Web.UI;
using System.Xml;
using System.Xml.Xsl;

namespace SelteRo.Common
{
    public static class ReflectionUtil
    {
        /// <summary>An instance of the type named by an assembly-qualified name, made by its parameterless ctor.</summary>
        public static T CreateInstance<T>(string typeName)
        {
            var type = Type.GetType(typeName, true);
            return (T)Activator.CreateInstance(type);
        }
    }

    public static class XslSimpleTransform
    {
        /// <summary>The XML transformed by the stylesheet file at xslPath, with the given arguments and extension objects.</summary>
        public static string Transform(string xml, string xslPath, XsltArgumentList arguments)
        {
            var xslt = new XslCompiledTransform();
            using (var stream = File.OpenRead(xslPath))
            using (var xsl = XmlReader.Create(stream))
                xslt.Load(xsl);

            using (var input = XmlReader.Create(new StringReader(xml)))
            using (var output = new StringWriter())
            {
                xslt.Transform(input, arguments, output);
                return output.ToString();
            }
        }
    }

    /// <summary>Extension object handed to XSL views under "sb:tokens".</summary>
    public class XslTokens
    {
    }

    /// <summary>Extension object handed to XSL views under "sb:html".</summary>
    public class HtmlUtils
    {
    }

    public static class ClientResManager
    {
        /// <summary>Adds a script file to the page once per key.</summary>
        public static void RegisterHeadJs(Page page, AppInfo appInfo, string key, string url)
        {
            if (!page.ClientScript.IsClientScriptIncludeRegistered(typeof(ClientResManager), key))
                page.ClientScript.RegisterClientScriptInclude(typeof(ClientResManager), key, url);
        }

        /// <summary>Adds an inline script to the page's head (to its form when it has no server head), once per script.</summary>
        public static void RegisterHeadJsScript(Page page, AppInfo appInfo, string script)
        {
            if (page.Header == null)
                RegisterJsScript(page, appInfo, script, script);
            else if (!page.Items.Contains(script))
            {
                page.Items[script] = true;
                page.Header.Controls.Add(new LiteralControl("<script type=\"text/javascript\">" + script + "</script>"));
            }
        }

        /// <summary>Adds an inline script to the page once per key.</summary>
        public static void RegisterJsScript(Page page, AppInfo appInfo, string key, string script)
        {
            if (!page.ClientScript.IsClientScriptBlockRegistered(typeof(ClientResManager), key))
                page.ClientScript.RegisterClientScriptBlock(typeof(ClientResManager), key, script, true);
        }
    }
}

namespace SelteRo.Common.Templates
{
    /// <summary>The UI library a template view needs.</summary>
    public enum UiLibraryEnum
    {
        None,
        Bootstrap2,
        Bootstrap3,
        Bootstrap4
    }
}
