/*
 * Holds one template as loaded from its config: its id, display name, location on disk and as a
 * URL, its views and its parameter definitions. FolderName is worked out from FolderPath on every
 * read.
 */
using System.Collections.Generic;
using System.Web.UI;
using SelteRo.Common.Config;
using Newtonsoft.Json;

namespace SelteRo.Common2.Templating
{
    public class TemplateDefinition
    {
        public string Id { get; set; }

        public string FriendlyName { get; set; }

        public string FolderName => System.IO.Path.GetFileName(FolderPath);

        public string FolderPath { get; set; }

        public string Url { get; set; }

        public Common.AppInfo AppInfo { get; set; }

        public IList<TemplateView> Views { get; set; } = new List<TemplateView>();

        public IList<ParameterDefinition> Configuration { get; set; } = new List<ParameterDefinition>();
    }
}
