/*
 * Registers scripts, stylesheets and inline script blocks on an ASP.NET page. Depending on the
 * call, it uses DNN's ClientResourceManager, DnnJsInclude controls added to the page's
 * ClientResourceIncludes container, child controls in the head, or the page's ClientScript
 * manager. The many RegisterScript overloads fill in defaults and funnel into a few terminal
 * calls. RegisterCss and RegisterJs take the DNN path only for CDefault pages, and other pages get
 * a URL versioned with AppInfo.Build. Priorities for the DNN registrations come from per-request
 * counters in HttpContext items, so files registered earlier in a request get lower numbers.
 */
using System;
using System.IO;
using System.Web.UI;
using SelteRo.Common;
using SelteRo.Common2.Services.Asp;
using DotNetNuke.Framework;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Web.Client.ClientResourceManagement;
using static DotNetNuke.Web.Client.FileOrder;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SelteRo.Common2.Services.Dnn
{
    public class ClientResourceService : IClientResourceService
    {
        private readonly IHttpRuntimeService httpRuntimeService;
        private readonly IHttpContextService httpContextService;

        /// <summary>
        /// These fixed values sit below CounterStartPriority, so angular.min.js and dnnsf.js get
        /// lower numbers than any counter-assigned script in the same request.
        /// </summary>
        private const int AngularPriority = 110;
        private const int DnnsfPriority = 120;
        private const int CounterStartPriority = 200;

        public ClientResourceService(IHttpRuntimeService httpRuntimeService, IHttpContextService httpContextService)
        {
            this.httpRuntimeService = httpRuntimeService;
            this.httpContextService = httpContextService;
        }

        public void RegisterScript(Page page, string filePath)
        {
            ClientResourceManager.RegisterScript(page, filePath);
        }

        public void RegisterScript(Page page, string filePath, Js priority)
        {
            ClientResourceManager.RegisterScript(page, filePath, priority);
        }

        public void RegisterScript(Page page, string filePath, Js priority, ClientResourceProvider provider)
        {
            ClientResourceManager.RegisterScript(page, filePath, priority, provider.Name);
        }

        public void RegisterScript(Page page, string filePath, ClientResourceProvider provider)
        {
            // With no priority given, Js.DefaultPriority is used together with the provider's
            // Name.
            ClientResourceManager.RegisterScript(page, filePath, Js.DefaultPriority, provider.Name);
        }

        /// <summary>
        /// Overloads that take htmlAttributes bypass ClientResourceManager and end in the
        /// DnnJsInclude overload below. Without a provider they use DnnBodyProvider, and without a
        /// priority they use Js.DefaultPriority.
        /// </summary>
        public void RegisterScript(Page page, string filePath, string htmlAttributes)
        {
            RegisterScript(page, filePath, Js.DefaultPriority, ClientResourceDefaultProviders.DnnBodyProvider, htmlAttributes);
        }

        public void RegisterScript(Page page, string filePath, Js priority, string htmlAttributes)
        {
            RegisterScript(page, filePath, (int) priority, ClientResourceDefaultProviders.DnnBodyProvider, htmlAttributes);
        }

        public void RegisterScript(Page page, string filePath, Js priority, ClientResourceProvider provider, string htmlAttributes)
        {
            RegisterScript(page, filePath, (int) priority, provider, htmlAttributes);
        }

        public void RegisterScript(Page page, string filePath, int priority, ClientResourceProvider provider, string htmlAttributes)
        {
            // Name and version are passed on as empty strings.
            RegisterScript(page, filePath, priority, provider, "", "", htmlAttributes);
        }

        public void RegisterScript(Page page, string filePath, ClientResourceProvider provider, string htmlAttributes)
        {
            RegisterScript(page, filePath, Js.DefaultPriority, provider, htmlAttributes);
        }

        /// <summary>
        /// Builds a DnnJsInclude that carries the forced provider name, priority and raw attribute
        /// string, and adds it to the control with ID ClientResourceIncludes. If the page has no
        /// such control, the null-conditional turns the call into a silent no-op and nothing is
        /// registered.
        /// </summary>
        public void RegisterScript(Page page, string filePath, int priority, ClientResourceProvider provider, string name, string version, string htmlAttributes)
        {
            var ctl = new DnnJsInclude
            {
                ForceProvider = provider.Name,
                Priority = priority,
                FilePath = filePath,
                Name = name,
                Version = version,
                HtmlAttributesAsString = htmlAttributes
            };
            
            page.FindControl("ClientResourceIncludes")?.Controls.Add(ctl);
        }

        public void RegisterStylesheet(Page page, string filePath)
        {
            ClientResourceManager.RegisterStyleSheet(page, filePath);
        }

        public void RegisterStylesheet(Page page, string filePath, Css priority)
        {
            ClientResourceManager.RegisterStyleSheet(page, filePath, priority);
        }

        /// <summary>
        /// The key is derived from the content's hash code, so registering the same text twice on
        /// one page emits it only once.
        /// </summary>
        public void RegisterScriptBlock(Page page, string scriptContent)
        {
            if (scriptContent == null) throw new ArgumentNullException("scriptContent");

            var key = string.Format("SelteRo_ClientResourceService_{0}", scriptContent.GetHashCode());
            RegisterScriptBlock(page, key, scriptContent);
        }

        public void RegisterScriptBlock(Page page, string scriptKey, string scriptContent)
        {
            if (page == null) throw new ArgumentNullException("page");
            if (scriptContent == null) throw new ArgumentNullException("scriptContent");

            if (page.ClientScript.IsClientScriptBlockRegistered(scriptKey))
                return;

            // A ';' is appended, and the final true makes ASP.NET wrap the content in script tags.
            // The key is scoped to the page's runtime type.
            page.ClientScript.RegisterClientScriptBlock(page.GetType(), scriptKey, scriptContent + ";", true);
        }

        public void RegisterScriptBlockOnReady(Page page, string scriptKey, string scriptContent)
        {
            // Wraps the content in a DOMContentLoaded listener so that it runs after the document
            // is parsed. Duplicates are still detected by the caller's scriptKey.
            var script = "document.addEventListener('DOMContentLoaded', function() { " + scriptContent + " }, false);";
            RegisterScriptBlock(page, scriptKey, script);
        }

        public void RegisterHeadScriptBlock(Page page, string scriptContent)
        {
            if (scriptContent == null) throw new ArgumentNullException("scriptContent");

            var key = string.Format("SelteRo_ClientResourceService_{0}", scriptContent.GetHashCode());
            RegisterHeadScriptBlock(page, key, scriptContent);
        }

        /// <summary>
        /// Tries three targets in order: a PlaceHolder with ID ClientDependencyHeadJs, then the
        /// page header if its Controls collection is not read-only, then ClientScript. The first
        /// two dedupe by control ID through AddScriptBlockToControl and add no trailing ';'. The
        /// last dedupes by key and emits the block inside the form rather than in the head.
        /// </summary>
        public void RegisterHeadScriptBlock(Page page, string scriptKey, string scriptContent)
        {
            if (page == null) throw new ArgumentNullException("page");
            if (scriptContent == null) throw new ArgumentNullException("scriptContent");

            if (page.FindControl("ClientDependencyHeadJs") is PlaceHolder cph)
            {
                AddScriptBlockToControl(cph, scriptKey, scriptContent);
                return;
            }

            if (page.Header != null && !page.Header.Controls.IsReadOnly)
            {
                AddScriptBlockToControl(page.Header, scriptKey, scriptContent);
                return;
            }

            if (page.ClientScript.IsClientScriptBlockRegistered(scriptKey))
                return;

            page.ClientScript.RegisterClientScriptBlock(page.GetType(), scriptKey, scriptContent + ";", true);
        }

        public void RequestJQueryRegistration()
        {
            JavaScript.RequestRegistration(CommonJs.jQuery);
        }

        public void RegisterCss(Page page, AppInfo app, string path)
        {
            // Makes a ~/ path app-absolute. With AppDomainAppVirtualPath "/site" and
            // "~/css/a.css", TrimEnd gives "/site" and Substring(1) gives "/css/a.css", so the
            // result is "/site/css/a.css". With "/" the result is just "/css/a.css".
            if (path.IndexOf("~/") == 0)
                path = httpRuntimeService.AppDomainAppVirtualPath.TrimEnd('/') + path.Substring(1);

            // CDefault pages go through ClientResourceManager with the next CSS counter priority.
            // Other pages get a link tag only if the header exists and is writable; otherwise
            // nothing is registered.
            if (page is CDefault p)
            {
                ClientResourceManager.RegisterStyleSheet(p, path, GetCssPriority());
            }
            else if (page.Header != null && !page.Header.Controls.IsReadOnly)
            {
                // The Literal's ID comes from the path's hash, so the same path is added to the
                // header once. The version is joined with '&' when a '?' appears after the first
                // character, so "/a.css?x=1" becomes "/a.css?x=1&v=" plus Build; otherwise it is
                // joined with '?'.
                var uniqueId = "dnnsfcss" + path.GetHashCode();
                if (page.Header.FindControl(uniqueId) != null) return;

                var style = new Literal
                {
                    Text =
                        $"<link href=\"{path}{(path.IndexOf('?') > 0 ? '&' : '?')}v={app.Build}\" type=\"text/css\" rel=\"stylesheet\" />",
                    ID = uniqueId
                };

                page.Header.Controls.Add(style);
            }
        }

        /// <summary>
        /// The path doubles as the include id, and DnnBodyProvider's name is used unless a provider
        /// is given.
        /// </summary>
        public void RegisterJs(Page page, AppInfo app, string path)
        {
            RegisterJs(page, app, path, path);
        }

        public void RegisterJs(Page page, AppInfo app, string id, string path)
        {
            RegisterJs(page, app, id, path, ClientResourceDefaultProviders.DnnBodyProvider.Name);
        }

        public void RegisterJs(Page page, AppInfo app, string id, string path, ClientResourceProvider provider)
        {
            RegisterJs(page, app, id, path, provider.Name);
        }

        public void RegisterJs(Page page, AppInfo app, string id, string path, string provider)
        {
            if (path.IndexOf("~/") == 0)
                path = httpRuntimeService.AppDomainAppVirtualPath.TrimEnd('/') + path.Substring(1);

            // CDefault pages register through ClientResourceManager with a priority from
            // GetJsPriority and the named provider. Other pages get a ClientScript include keyed
            // by id with v=Build in the query, and the provider is not used on that path.
            if (page is CDefault p)
            {
                ClientResourceManager.RegisterScript(p, path, GetJsPriority(path), provider);
            }
            else
            {
                var appPath = $"{path}{(path.IndexOf('?') > 0 ? '&' : '?')}v={app.Build}";
                page.ClientScript.RegisterClientScriptInclude(page.GetType(), id, appPath);
            }
        }

        public void ClearFileExistsCache(string relativePath)
        {
            ClientResourceManager.ClearFileExistsCache(relativePath);
        }

        /// <summary>
        /// The script key becomes the element's ID, and the add is skipped when a control with that
        /// ID is already found; this is what dedupes head script blocks.
        /// </summary>
        private void AddScriptBlockToControl(Control control, string scriptKey, string scriptContent)
        {
            if (control.FindControl(scriptKey) != null) return;

            var scriptElement = new HtmlGenericControl("script");
            scriptElement.Attributes.Add("type", "text/javascript");
            scriptElement.InnerHtml = scriptContent;
            scriptElement.ID = scriptKey;

            control.Controls.Add(scriptElement);
        }

        private int GetJsPriority(string path)
        {
            // The query string is dropped before the file name is taken, so "/js/dnnsf.js?v=3"
            // still maps to DnnsfPriority.
            var fileName = Path.GetFileName(UriUtil.DropQueryString(path));
            switch (fileName)
            {
                case "angular.min.js":
                    return AngularPriority;

                case "dnnsf.js":
                    return DnnsfPriority;

                default:
                    // The counter lives in per-request HttpContext items under "Crm.Js" and starts
                    // at 200. The first other script in a request gets 200 and the next gets 201,
                    // so these scripts keep their registration order. It is seeded as a boxed Js
                    // value and written back as a plain int.
                    if (!httpContextService.Items.Contains("Crm.Js"))
                        httpContextService.Items["Crm.Js"] = (Js) CounterStartPriority;

                    var itmIndex = (int) httpContextService.Items["Crm.Js"];
                    httpContextService.Items["Crm.Js"] = itmIndex + 1;

                    return itmIndex;
            }
        }

        private int GetCssPriority()
        {
            // Uses the same counter scheme as scripts but under its own "Crm.Css" key, so CSS and
            // script numbering advance independently within a request.
            if (!httpContextService.Items.Contains("Crm.Css"))
                httpContextService.Items["Crm.Css"] = (Css) CounterStartPriority;

            var itmIndex = (int) httpContextService.Items["Crm.Css"];
            httpContextService.Items["Crm.Css"] = itmIndex + 1;

            return itmIndex;
        }
    }
}
