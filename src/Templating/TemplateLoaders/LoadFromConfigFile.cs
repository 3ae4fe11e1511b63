/*
 * Loads a template from a JSON config file in its folder, named template.json.config unless
 * MainConfig is changed. It returns null when the file is absent, so callers can try another
 * source. After deserializing, it fills in the app, disk path and URL, links each view back to the
 * app and the template, and uses the folder name as the id when none is given.
 */
using System.IO;
using SelteRo.Common;

namespace SelteRo.Common2.Templating.TemplateLoaders
{
    public class LoadFromConfigFile : ITemplateLoader
    {
        public string MainConfig { get; set; } = "template.json.config";

        public TemplateDefinition Load(Common.AppInfo appInfo, string appRelativeTemplatePath)
        {
            // Example: "templates/card" gives FolderPath BasePath\templates\card and Url
            // BaseUrl/templates/card.
            var templatePath = appInfo.BasePath + "\\" + appRelativeTemplatePath.Replace('/', '\\').Trim('\\');
            var mainConfig = System.IO.Path.Combine(templatePath, MainConfig);

            if (!System.IO.File.Exists(mainConfig))
            {
                return null;
            }

            var template = JsonUtil.DeserializeObject<TemplateDefinition>(System.IO.File.ReadAllText(mainConfig));

            template.AppInfo = appInfo;
            template.FolderPath = templatePath;
            template.Url = appInfo.BaseUrl + "/" + appRelativeTemplatePath.Replace('\\', '/').Trim('/');

            // set the appinfo, we don't show it in json views
            if (template.Views != null)
            {
                foreach (var v in template.Views)
                {
                    v.AppInfo = appInfo;
                    v.TemplateDefinition = template;
                }
            }

            if (string.IsNullOrEmpty(template.Id))
            {
                template.Id = System.IO.Path.GetFileName(templatePath);
            }

            return template;
        }
    }
}
