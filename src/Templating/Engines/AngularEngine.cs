/*
 * Renders a view as an AngularJS block. RegisterIncludes puts AngularJS and a shared "seltero"
 * module on the page. The control-based Render writes a script that bootstraps a per-instance app
 * whose scope holds the serialized model, plus a div that invokes the entry-point directive with
 * the template URL. The IRenderContainer overload throws NotSupportedException.
 */
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SelteRo.Common;
using SelteRo.Common2.Templating.Containers;

namespace SelteRo.Common2.Templating.Engines
{
    public class AngularEngine : ITemplateEngine
    {
        public void RegisterIncludes(Common.AppInfo app, Page page)
        {
            ClientResManager.RegisterHeadJs(page, app, "dnnsfAngular", app.BaseUrl + "/static/angular/angular.min.js");
            ClientResManager.RegisterJsScript(page, app, "selteroModule", "var seltero = angular.module('seltero', []);");
        }

        public void Render(Common.AppInfo app, Control container, string uniqueId, object model, TemplateDefinition template, TemplateView view, SettingsDictionary paremeters = null)
        {
            var   dv   = new HtmlGenericControl("div");
            var   json = new Common.Json.JsonSerializer().Serialize(model, "*");
            // Braces are doubled because of string.Format: {0} is the unique id, {1} the model
            // JSON, {2} the directive attribute and {3} the template URL. The script uses jQuery
            // as $. When the model is an array, list holds the array and model holds its first
            // item.
            const string blockTemplate = @"
<script>

setTimeout(function() {{
    angular.module('SelteRo{0}App', [ 'seltero' ]).controller('SelteRo{0}Ctl', function($scope, $http, $templateCache) {{

        $scope.model = {1};
        if ($.isArray($scope.model)) {{
            $scope.list = $scope.model;
             $scope.model = $scope.list ? $scope.list[0] : null;
        }}

    }});
    angular.bootstrap($('#SelteRo{0}Block'), ['SelteRo{0}App']);
}},1);

</script>
<div id=""SelteRo{0}Block"" data-ng-controller=""SelteRo{0}Ctl"">
    <div data-{2}="""" data-template-url=""{3}""></div>
</div>

";
            // The entry point is turned into dash case for the attribute: "myWidget" becomes
            // "my-widget", while "MyWidget" becomes "-my-widget".
            dv.InnerHtml = string.Format(blockTemplate, uniqueId, json, Regex.Replace(view.EntryPoint, "[A-Z]", "-$0").ToLower(), template.Url + "/" + view.TemplateFile);
            container.Controls.Add(dv);
        }

        public void Render<T>(Common.AppInfo app, IRenderContainer container, TemplateView view, T model) where T : ITemplateModel
        {
            throw new System.NotSupportedException();
        }
    }
}
