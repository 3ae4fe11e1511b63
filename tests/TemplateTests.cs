/*
 * xUnit tests that exercise the template service and the fallbacks used when the integrated
 * product is absent. The template tests write template folders to disk, load them through the
 * service, and render them into in-memory or page-control containers. They assert on the rendered
 * markup, the client includes and the error messages. The fallback tests resolve each service from
 * the root container and check the results that the conditions, permissions and null services give
 * with no product data behind them.
 */
using System;
using System.IO;
using System.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using SelteRo.Common;
using SelteRo.Common.Conditions;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Model;
using SelteRo.Common2.Model.ElveZa;
using SelteRo.Common2.Model.MyTokens;
using SelteRo.Common2.Services.PlantAnApp;
using SelteRo.Common2.Services.PlantAnApp.ConfigConditions;
using SelteRo.Common2.Services.Ui;
using SelteRo.Common2.Templating;
using SelteRo.Common2.Templating.TemplateLoaders;
using Xunit;

namespace SelteRo.Common2.Tests
{
    /// <summary>J18: templates read from an app's template folders and rendered into containers.</summary>
    [Collection("Site")]
    public class TemplateTests : IDisposable
    {
        /// <summary>
        /// The output has no indentation, so rendering the two items gives exactly
        /// "&lt;ul&gt;&lt;li&gt;A&lt;/li&gt;&lt;li&gt;B&lt;/li&gt;&lt;/ul&gt;" once trimmed, and
        /// the tests compare against that string.
        /// </summary>
        private const string Xsl = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"html\" indent=\"no\"/>"
            + "<xsl:template match=\"/\"><ul><xsl:for-each select=\"items/item\"><li><xsl:value-of select=\".\"/></li></xsl:for-each></ul></xsl:template></xsl:stylesheet>";

        /// <summary>
        /// Main uses the XSL engine with view.xsl, a relative CSS include and a rooted JS include.
        /// Html has no template file. The render test expects grid.css to come out as grid.Url +
        /// "/grid.css" while "/lib/site.js" is kept as written.
        /// </summary>
        private const string Config = "{\"FriendlyName\":\"Grid\",\"Views\":[{\"Name\":\"Main\",\"RenderEngine\":\"SelteRo.Common2.Templating.Engines.XslEngine, SelteRo.Common2\",\"TemplateFile\":\"view.xsl\","
            + "\"UiLibrary\":\"Bootstrap3\",\"CssIncludes\":[{\"RelativeUrl\":\"grid.css\"}],\"JsIncludes\":[{\"RelativeUrl\":\"/lib/site.js\",\"Priority\":5}]},{\"Name\":\"Html\",\"RenderEngine\":\"SelteRo.Common2.Templating.Engines.HtmlEngine, SelteRo.Common2\"}]}";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own site directory, and
        /// Dispose removes it.
        /// </summary>
        private readonly string site = Path.Combine(SiteFixture.Site, "tmpl-" + Guid.NewGuid().ToString("N"));
        private readonly AppInfo app;
        private readonly ITemplateService templates = GlobalContainer.RootProvider.Resolve<ITemplateService>();
        private readonly IRenderContainerFactory containers = GlobalContainer.RootProvider.Resolve<IRenderContainerFactory>();
        // Template lists are cached by app base path and relative path: one folder name per test.
        private readonly string folder = "templates-" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// The XML has two item elements, so the stylesheet yields two li entries.
        /// </summary>
        private class Items : ITemplateModel
        {
            public string ToXml() => "<items><item>A</item><item>B</item></items>";
        }

        /// <summary>
        /// The loader invents an Id from the folder name, so a key like "loaded-Bare" shows that
        /// this loader, not a config file, produced the definition.
        /// </summary>
        private class NamedLoader : ITemplateLoader
        {
            public TemplateDefinition Load(AppInfo appInfo, string appRelativeTemplatePath) => new TemplateDefinition { Id = "loaded-" + Path.GetFileName(appRelativeTemplatePath) };
        }

        /// <summary>
        /// Sets up four kinds of folder: Grid has a config and a view, Bare has no config, and
        /// Empty has a config with Id "empty" and no views.
        /// </summary>
        public TemplateTests()
        {
            // The second app in the fallback test reuses this MasterCacheKey with a different
            // BasePath.
            app = new AppInfo { BasePath = Path.Combine(site, "app"), BaseUrl = "/DesktopModules/App", MasterCacheKey = "tmpl.master" };
            Write(folder + "/Grid/template.json.config", Config);
            Write(folder + "/Grid/view.xsl", Xsl);
            Write(folder + "/Bare/readme.txt", "no config here");
            Write(folder + "/Empty/template.json.config", "{\"Id\":\"empty\",\"Views\":[]}");
        }

        private void Write(string relativePath, string text)
        {
            var path = Path.Combine(app.BasePath, relativePath);
            // Creates the template folder, and any missing parents, before writing the file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public void Dispose()
        {
            Directory.Delete(site, true);
        }

        [Fact]
        public void Template_is_read_from_its_folder_config_and_a_view_renders_with_the_xsl_engine()
        {
            // The lookup uses "GRID", yet the test expects Id "Grid", so the template name is
            // matched regardless of case.
            var grid = templates.GetTemplate(app, folder, "GRID");
            var container = containers.CreateInMemory();

            // A null view name is expected to render the first view, Main.
            templates.Render(app, container, grid, null, new Items());

            Assert.Equal("Grid", grid.Id);
            Assert.Same(grid, grid.Views[0].TemplateDefinition);
            // The URL is BaseUrl, then the folder, then the template's directory name.
            Assert.Equal("/DesktopModules/App/" + folder + "/Grid", grid.Url);
            Assert.Equal("<ul><li>A</li><li>B</li></ul>", container.GetContents().Trim());
            Assert.Equal(new[] { grid.Url + "/grid.css", "/lib/site.js" }, container.GetClientIncludes().Select(i => i.RelativeUrl));
        }

        [Fact]
        public void A_view_renders_into_a_page_control_and_accumulates()
        {
            // The control is added to a Page before the container is created from it.
            var page = new System.Web.UI.Page();
            var control = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
            page.Controls.Add(control);
            var container = containers.Create(control);
            var grid = templates.GetTemplate(app, folder, "Grid");

            templates.Render(app, container, grid, "Main", new Items());
            // The second render appends to the control rather than replacing it, so the markup
            // appears twice.
            templates.Render(app, container, grid, "Main", new Items());

            Assert.Equal("<ul><li>A</li><li>B</li></ul><ul><li>A</li><li>B</li></ul>", control.InnerHtml);
        }

        [Fact]
        public void Folders_without_config_fall_back_to_the_registered_loader_else_stay_empty()
        {
            var withoutLoader = templates.GetTemplates(app, folder);
            Assert.Equal(new[] { "Bare", "empty", "Grid" }, withoutLoader.Keys.OrderBy(k => k, StringComparer.OrdinalIgnoreCase));
            // A folder without a config, with no loader registered, still gets a key but its value
            // is null.
            Assert.Null(withoutLoader["Bare"]);
            // The shared master cache key with a different BasePath must not return the first
            // app's cached list: only "Own" is expected.
            var second = new AppInfo { BasePath = Path.Combine(site, "second"), BaseUrl = "/DesktopModules/Second", MasterCacheKey = "tmpl.master" };
            Directory.CreateDirectory(Path.Combine(second.BasePath, folder, "Own"));
            Assert.Equal("Own", templates.GetTemplates(second, folder).Single().Key);

            // A fresh folder name means no list is cached yet, so the loader registered next is
            // used on the first read.
            Write(folder + "-other/Bare/readme.txt", "no config here");
            templates.RegisterTemplateLoader(app, folder + "-other", new NamedLoader());
            Assert.Equal("loaded-Bare", templates.GetTemplates(app, folder + "-other").Single().Key);
        }

        [Fact]
        public void Render_refuses_templates_without_views_unknown_views_and_engines_without_containers()
        {
            var container = containers.CreateInMemory();
            var grid = templates.GetTemplate(app, folder, "Grid");

            // The message uses the template Id "empty", not the folder name "Empty".
            Assert.Equal("No views defined for template empty", Assert.Throws<Exception>(() => templates.Render(app, container, templates.GetTemplate(app, folder, "empty"), null, new Items())).Message);
            // Lowercase "main" is rejected even though the view is "Main", so view names are
            // compared case-sensitively, unlike template names.
            Assert.Equal("Invalid view name main", Assert.Throws<Exception>(() => templates.Render(app, container, grid, "main", new Items())).Message);
            // The Html view's engine is expected to refuse rendering into a container.
            Assert.Throws<NotSupportedException>(() => templates.Render(app, container, grid, "Html", new Items()));
        }
    }

    /// <summary>J41: with the integrated product absent, its conditions and services fall back.</summary>
    [Collection("Site")]
    public class IntegrationFallbackTests
    {
        private static T Get<T>() => GlobalContainer.RootProvider.Resolve<T>();

        [Fact]
        public void Conditions_on_the_product_follow_the_integration_and_the_invert_setting()
        {
            var integration = Get<IPlantAnAppIntegration>();
            // A definition with no settings means no inversion, so the check reports the product
            // as absent.
            var isSite = new IsPlantAnApp(integration) { Definition = new ConditionDefinition() };
            // InvertCheck "true" flips the same false result to true.
            var inverted = new IsPlantAnApp(integration) { Definition = new ConditionDefinition { Settings = new SettingsDictionary { ["InvertCheck"] = "true" } } };

            Assert.False(isSite.Evaluate());
            Assert.True(inverted.Evaluate());
            Assert.False(new IsPlantAnAppPortal(integration).Evaluate(0));
        }

        [Fact]
        public void Empty_feature_permissions_allow_administrators_only()
        {
            var empty = Get<IPlantAnAppIntegration>().GetFeaturePermissions("Reports");
            var portal = new PortalSettings(0);

            // A subfeature that was never configured comes back empty rather than null.
            Assert.True(empty.GetSubFeature("Export").IsEmpty);
            Assert.False(empty.IsUserAllowed(portal, new UserInfo { Roles = new[] { "Registered Users" } }, "View"));
            // The lowercase "administrators" role is accepted, so the role comparison ignores
            // case.
            Assert.True(empty.IsUserAllowed(portal, new UserInfo { Roles = new[] { "administrators" } }, "View"));
        }

        [Fact]
        public void Role_permissions_count_at_the_feature_and_through_its_subfeatures()
        {
            // Only the Export subfeature grants View to Editors. The parent feature has no roles
            // of its own, so the test relies on permissions being found through its subfeatures.
            var roles = new RolePermissionsCollection { ["View"] = new System.Collections.Generic.List<string> { "Editors" } };
            var feature = new FeaturePermissionsCollection(new FeaturesCollection { ["Export"] = new FeaturePermissionsCollection(roles) });
            var editor = new UserInfo { Roles = new[] { "Editors" } };

            // "view" in lowercase still matches the View permission.
            Assert.True(feature.IsUserAllowed(editor, "view"));
            Assert.False(feature.IsUserAllowed(editor, "Edit"));
            // A user with no roles is denied.
            Assert.False(feature.IsUserAllowed(new UserInfo(), "View"));
        }

        [Fact]
        public void Null_services_ignore_notifications_and_refuse_work()
        {
            // The notification must return without throwing.
            Get<IMyTokensVersioner>().TokenCreated(new Token());
            Assert.Throws<NotImplementedException>(() => Get<IMyTokensService>().GetNamespaces(0));
            Assert.Throws<NotImplementedException>(() => Get<IMyTokensService>().UpdateToken(new Token()));
            Assert.Throws<NotImplementedException>(() => Get<IPaaNamespaceService>().GetAll());
            // This service throws a plain Exception whose message names the method called.
            Assert.Equal("[NullSearchBoostIntegrator] InitDefaultBehavior was called.", Assert.Throws<Exception>(() => Get<ISearchBoostIntegrator>().InitDefaultBehavior(0)).Message);
        }
    }
}
