using System.Collections.Generic;
using System.Web.UI;
using SelteRo.Common;
using SelteRo.Common.Templates;
using SelteRo.Common2.Model;
using SelteRo.Common2.Templating.Engines;
using Newtonsoft.Json;

namespace SelteRo.Common2.Templating
{
    public class TemplateView
    {
        /// <summary>
        /// Excluded from JSON; the loader sets it after reading the config file.
        /// </summary>
        [JsonIgnore]
        public Common.AppInfo AppInfo { get; set; }

        /// <summary>
        /// Back reference set by the loader; ignored in JSON to avoid a cycle with
        /// TemplateDefinition.Views.
        /// </summary>
        [JsonIgnore]
        public TemplateDefinition TemplateDefinition { get; set; }

        /// <summary>
        ///     Friendly name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Full Type Name implementing IEngineRenderer
        /// </summary>
        public string RenderEngine { get; set; }

        /// <summary>
        ///     UiLibrary required by the current template
        ///     Bootstrap2,Bootstrap3,Bootstrap4
        /// </summary>
        public UiLibraryEnum UiLibrary { get; set; }

        /// <summary>
        ///     The root template file which would work with the renderer
        /// </summary>
        public string TemplateFile { get; set; }

        /// <summary>
        ///     An entry point for angular applications, otherwise unused
        /// </summary>
        public string EntryPoint { get; set; }

        /// <summary>
        /// A new engine instance is created from RenderEngine on every read, so nothing is cached
        /// between renders.
        /// </summary>
        [JsonIgnore]
        public ITemplateEngine RenderEngineImpl => ReflectionUtil.CreateInstance<ITemplateEngine>(RenderEngine);

        public IList<CssInclude> CssIncludes { get; set; } = new List<CssInclude>();

        public IList<JsInclude> JsIncludes { get; set; } = new List<JsInclude>();
    }
}
