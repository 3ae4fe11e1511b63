/*
 * Serves a copy of the example site through a real HTTP host and drives the library's page,
 * handler, Web API and scheduler entry points over the network. The EntrySite types are the module
 * code that the generated pages and handler inherit. ExampleSite copies the example folder and the
 * test assemblies to a temporary folder, patches web.config to add SignInModule, writes .aspx,
 * .ascx and .ashx markup that names those types, and starts the host on a free port. Send adds an
 * X-Test-User header, which SignInModule turns into the request user; that is how a test acts as
 * admin or as an anonymous visitor. IClassFixture shares one ExampleSite across the
 * EntryPointTests and disposes it afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Web;
using System.Web.Helpers;
using System.Web.Hosting;
using System.Web.Http;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Web.Api;
using SelteRo.Common;
using SelteRo.Common.App;
using SelteRo.Common.Licensing.v3;
using SelteRo.Common.Upgrade;
using SelteRo.Common2.Api;
using SelteRo.Common2.Api.MethodAccess;
using SelteRo.Common2.Api.WebApi;
using SelteRo.Common2.EntryPoint;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.Logging;
using Xunit;

namespace SelteRo.Common2.Tests.EntrySite
{
    // The site's module code, as an app's assembly would hold it; the example site loads it from its bin.

    public class EntryTestApp : InjectableAppBase
    {
        /// <summary>
        /// Created on first use inside the hosted site and kept for the life of the app domain.
        /// </summary>
        private static EntryTestApp instance;

        /// <summary>Only in the served site: outside it no container is started.</summary>
        public static EntryTestApp Instance => HostingEnvironment.IsHosted ? instance ?? (instance = new EntryTestApp()) : null;

        public EntryTestApp() : base(false)
        {
            // The code matches the product value the tests pass to the credential manager, and
            // BasePath is the folder where ExampleSite writes the pages. BasePath needs
            // HostingEnvironment, so the app is only built when hosted.
            AppInfo = new AppInfo { Code = "entrytest", Name = "Entry Test", Build = "7", BaseUrl = "/DesktopModules/EntryTest", CommonUrl = "/DesktopModules/SelteRo/Common",
                BasePath = Path.Combine(HostingEnvironment.ApplicationPhysicalPath, "DesktopModules", "EntryTest") };
        }

        public override AppInfo AppInfo { get; protected set; }

        /// <summary>
        /// The Bases handler method reports whether this property has been set.
        /// </summary>
        [IoCService]
        public IGlobalsService Globals { get; set; }
    }

    public class AdminPage : InjectableAdminPage
    {
        /// <summary>
        /// An anonymous request is redirected to login rather than served, as
        /// AdminScreensSendUsersWithoutEditRightsToLogin shows.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) => InitAdmin(typeof(AdminPage), EntryTestApp.Instance.AppInfo);
    }

    public class ActivatePage : InjectableActivatePage
    {
        [IoCService]
        protected IPortalService Portals { get; set; }

        /// <summary>
        /// Instance is null outside the hosted site, so this page can only be built inside it.
        /// </summary>
        public ActivatePage() : base(EntryTestApp.Instance.AppInfo)
        {
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The key comes from the query string. The test expects activation to be refused with
            // the store's refusal message.
            var activated = Activate(new LicenseInfo { ProductCode = AppInfo.Code, LicenseKey = Request.QueryString["key"] });
            // Writes plain text that the test compares by its start: the result, whether injection
            // happened, then the message.
            Response.Write($"activated={activated};injected={Portals != null};{ActivationMessage}");
        }
    }

    public class ModuleView : InjectableDnnView
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // InitView has to run before ManageUrl, and the test shows the link it produces
            // carrying the alias, module, tab and language.
            InitView(EntryTestApp.Instance.AppInfo);
            Controls.Add(new System.Web.UI.LiteralControl("<a id=\"manage\" href=\"" + ManageUrl("Admin.aspx") + "\"></a>"));
        }
    }

    public class SkinView : InjectableSkinView
    {
        [IoCService]
        public IPortalService Portals { get; set; }
    }

    public class SkinContainer : InjectableSkinContainer
    {
        [IoCService]
        public IPortalService Portals { get; set; }
    }

    public class UserControl : InjectableUserControlBase
    {
        [IoCService]
        public IPortalService Portals { get; set; }
    }

    /// <summary>The tab page (DNN's part): the skin, a container and the module's view control loaded for module 1.</summary>
    public class TabPage : System.Web.UI.Page
    {
        protected void Page_Init(object sender, EventArgs e)
        {
            // View.ascx is resolved relative to this page's folder, where ExampleSite writes both
            // files.
            var view = (PortalModuleBase)LoadControl("View.ascx");
            view.ModuleConfiguration = ModuleController.Instance.GetModule(1, 1, false);
            // The skin, container and control are only constructed and never added to the page, so
            // the "True,True,True" in the test shows their services were filled during
            // construction.
            var skin = new SkinView();
            var container = new SkinContainer();
            var control = new UserControl();
            Form.Controls.Add(view);
            Form.Controls.Add(new System.Web.UI.LiteralControl($"<p id=\"injected\">{skin.Portals != null},{container.Portals != null},{control.Portals != null}</p>"));
        }
    }

    /// <summary>An .ashx handler of the app: a token page, a saving method behind the anti-forgery check, an embeddable answer.</summary>
    public class AppHandler : InjectableWebServiceBase
    {
        public void Token(HttpContext context)
        {
            // With no old cookie token passed, a new pair is issued. The JSON layout is fixed
            // because the test picks the values out by position.
            AntiForgery.GetTokens(null, out var cookieToken, out var formToken);
            context.Response.Write("{\"cookie\": \"" + cookieToken + "\", \"form\": \"" + formToken + "\"}");
        }

        public void Save(HttpContext context)
        {
            // On failure the handler just stops; the test shows that the 401 answer with a JSON
            // error comes from the validation call.
            if (!ValidateAntiForgeryToken(context))
                return;
            context.Response.Write("{\"saved\": true}");
        }

        public void Embed(HttpContext context)
        {
            // Only marked requests let another site frame the answer, and the test shows
            // ALLOW-FROM naming the referrer's origin.
            GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProviderFactory>(false).Create(context).MarkRequestForEmbed();
            context.Response.Write("{}");
        }

        /// <summary>DNN's part: the scheduler creates the client with its history item and calls DoWork.</summary>
        public void Schedule(HttpContext context)
        {
            // The handler builds the history item itself so it can report what DoWork wrote into
            // it.
            var item = new ScheduleHistoryItem();
            new EntryScheduler(item).DoWork();
            // The notes are JavaScript-string-encoded so that the site path can sit inside the
            // JSON string.
            context.Response.Write($"{{\"succeeded\": {item.Succeeded.ToString().ToLower()}, \"notes\": \"{HttpUtility.JavaScriptStringEncode(item.LogNotes)}\"}}");
        }

        /// <summary>DNN's part: the module's business controller is asked to upgrade to the installed version.</summary>
        public void Upgrade(HttpContext context)
        {
            // The target version comes from the query, and the result text reports either
            // completion or that the upgrade was skipped.
            var result = new EntryUpgrade().UpgradeModule(context.Request.QueryString["version"]);
            context.Response.Write($"{{\"result\": \"{result}\", \"steps\": \"{string.Join(" ", EntryUpgrade.Steps)}\"}}");
        }

        public void Bases(HttpContext context)
        {
            // Each base class is created with new, and the output reports whether its services
            // were set, plus whether the lock is unlocked.
            var featureLock = new EntryLock();
            context.Response.Write($"{{\"app\": {(EntryTestApp.Instance.Globals != null).ToString().ToLower()}, \"lock\": {(featureLock.Portals != null).ToString().ToLower()}, " +
                                   $"\"unlocked\": {featureLock.IsUnlocked.ToString().ToLower()}, \"action\": {(new EntryActionInfo().Portals != null).ToString().ToLower()}, " +
                                   $"\"script\": {(new EntryScriptAction().Globals != null).ToString().ToLower()}, \"context\": {(new EntryActionContext().Portals != null).ToString().ToLower()}}}");
        }
    }

    public class EntryScheduler : InjectableSchedulerClient
    {
        [IoCService]
        protected IGlobalsService Globals { get; set; }

        public EntryScheduler(ScheduleHistoryItem item)
        {
            ScheduleHistoryItem = item;
        }

        public override void DoWork()
        {
            // The note includes the site's map path, which the test compares with the copied
            // folder.
            ScheduleHistoryItem.AddLogNote("site at " + Globals.ApplicationMapPath);
            ScheduleHistoryItem.Succeeded = true;
        }
    }

    public class EntryUpgrade : DnnUpgradeController
    {
        /// <summary>
        /// Static, so the list lives for the hosted app domain. A skipped second upgrade therefore
        /// still reports the steps from the first one.
        /// </summary>
        public static readonly System.Collections.Generic.List<string> Steps = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The logger and globals are resolved from the root container when the object is built.
        /// </summary>
        public EntryUpgrade() : base(GlobalContainer.RootProvider.Resolve<ILoggerFactory>(false).CreateSystemUpdatesLogger("EntryTest"), GlobalContainer.RootProvider.Resolve<IGlobalsService>(false))
        {
        }

        public override IApp Application => EntryTestApp.Instance;

        /// <summary>
        /// The steps are declared out of order. The test shows them run as 1.0.0, 1.1.0, then "*",
        /// and 2.0.0 is left out when the target is 1.1.0.
        /// </summary>
        [ForVersion("1.1.0")]
        private void Second(Version from, Version to) => Steps.Add("1.1.0");

        [ForVersion("1.0.0")]
        private void First(Version from, Version to) => Steps.Add("1.0.0");

        [ForVersion("2.0.0")]
        private void Later(Version from, Version to) => Steps.Add("2.0.0");

        [ForVersion("*")]
        private void Always(Version from, Version to) => Steps.Add("*");
    }

    public class EntryLock : InjectableFeatureLock
    {
        [IoCService]
        public IPortalService Portals { get; set; }
    }

    public class EntryActionInfo : InjectableActionInfoBase<EntryActionInfo>
    {
        [IoCService]
        public IPortalService Portals { get; set; }
    }

    public class EntryScriptAction : InjectableJavascriptActionImplBase
    {
        [IoCService]
        public IGlobalsService Globals { get; set; }
    }

    public class EntryActionContext : InjectableActionContext
    {
        [IoCService]
        public IPortalService Portals { get; set; }
    }

    /// <summary>DNN's sign-in, as far as the tests need it (the stand-in has none): the user named by the request's "X-Test-User" header.</summary>
    public class SignInModule : IHttpModule
    {
        /// <summary>
        /// The user is set at BeginRequest, before any page or API code runs. Without the header
        /// the request stays anonymous.
        /// </summary>
        public void Init(HttpApplication application) => application.BeginRequest += (sender, e) =>
        {
            var context = ((HttpApplication)sender).Context;
            if (context.Request.Headers["X-Test-User"] != null)
                context.Items["UserInfo"] = UserController.GetUserByName(0, context.Request.Headers["X-Test-User"]);
        };

        public void Dispose()
        {
        }
    }
}

namespace SelteRo.Common2.Api.Controllers
{
    // The app's Web API controller in the namespace RouteMapper maps.
    public class EntryTestController : ApiController
    {
        /// <summary>
        /// CrawlerIgnore makes the answer carry an X-Robots-Tag of none.
        /// </summary>
        [HttpGet, AllowAnonymous, CrawlerIgnore]
        public string Ping() => "pong";

        /// <summary>
        /// NakedBody hands over the raw text body, and the uppercased result is sent back as a JSON
        /// string.
        /// </summary>
        [HttpPost, AllowAnonymous]
        public string Echo([NakedBody] string body) => body.ToUpperInvariant();

        /// <summary>
        /// The admin gets through, while an anonymous caller gets 401.
        /// </summary>
        [HttpGet, PortalAdministratorOrDnnAuthorize(StaticRoles = "Subscribers")]
        public string Report() => "report";
    }
}

namespace SelteRo.Common2.Tests
{
    using SelteRo.Common2.Tests.EntrySite;

    /// <summary>The example site served from a temporary copy that holds the tests' own pages and their assembly.</summary>
    public sealed class ExampleSite : IDisposable
    {
        private readonly ExampleHost.Server server;

        public ExampleSite()
        {
            // Walks up from the test output folder until it reaches the folder holding
            // BackEnd.sln, where the example folder lives.
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BackEnd.sln")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            // A unique temporary folder keeps each fixture's copy separate.
            Folder = Path.Combine(Path.GetTempPath(), "entry-site-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(root, "example"), Folder);
            // The test assemblies go into bin, unless a file of that name is already there, so the
            // site can load the EntrySite types.
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                if (!File.Exists(Path.Combine(Folder, "bin", Path.GetFileName(dll))))
                    File.Copy(dll, Path.Combine(Folder, "bin", Path.GetFileName(dll)));

            var config = Path.Combine(Folder, "web.config");
            // The module is inserted just before the closing httpModules tag.
            File.WriteAllText(config, File.ReadAllText(config).Replace("</httpModules>", $"  <add name=\"TestSignIn\" type=\"{typeof(SignInModule).AssemblyQualifiedName}\" />\n    </httpModules>"));
            var pages = Directory.CreateDirectory(Path.Combine(Folder, "DesktopModules", "EntryTest")).FullName;
            // The minimal page gives server controls a form to render into. Activate.aspx gets no
            // markup because it writes its answer directly.
            const string html = "<html><head runat=\"server\"><title>t</title></head><body><form runat=\"server\"></form></body></html>";
            File.WriteAllText(Path.Combine(pages, "Admin.aspx"), Page(typeof(AdminPage)) + html);
            File.WriteAllText(Path.Combine(pages, "Activate.aspx"), Page(typeof(ActivatePage)));
            File.WriteAllText(Path.Combine(pages, "Default.aspx"), Page(typeof(TabPage)) + html);
            File.WriteAllText(Path.Combine(pages, "View.ascx"), $"<%@ Control Language=\"C#\" AutoEventWireup=\"true\" Inherits=\"{typeof(ModuleView).FullName}\" %>");
            File.WriteAllText(Path.Combine(pages, "AppApi.ashx"), $"<%@ WebHandler Language=\"C#\" Class=\"{typeof(AppHandler).FullName}\" %>");

            // Binding port 0 makes the system choose a free port. The listener is stopped so the
            // host can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = ExampleHost.Server.Start(Folder, port);
            Url = server.Url;
        }

        public string Folder { get; }

        public string Url { get; }

        /// <summary>Sends the request as the named user (null: anonymous); redirects are not followed.</summary>
        public HttpResponseMessage Send(HttpRequestMessage request, string user = null)
        {
            // Redirects are not followed, so tests can see the 302 answers. Cookies are not kept,
            // so each request carries only the headers the test adds.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { BaseAddress = new Uri(Url) })
            {
                if (user != null)
                    request.Headers.Add("X-Test-User", user);
                return client.SendAsync(request).Result;
            }
        }

        public HttpResponseMessage Get(string path, string user = null) => Send(new HttpRequestMessage(HttpMethod.Get, path), user);

        private static string Page(Type type) => $"<%@ Page Language=\"C#\" AutoEventWireup=\"true\" Inherits=\"{type.FullName}\" %>";

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            // The Host subfolder of the example is not copied.
            foreach (var dir in Directory.GetDirectories(from).Where(d => Path.GetFileName(d) != "Host"))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            server.Dispose();
            // If deleting the folder fails with an IOException, it is left behind.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public class EntryPointTests : IClassFixture<ExampleSite>
    {
        private readonly ExampleSite site;

        public EntryPointTests(ExampleSite site)
        {
            this.site = site;
        }

        private static string Body(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

        [Fact]
        public void CredentialManagerShowsTheAdminScreenWithNoLicensedFeature()
        {
            // The product and the tab and module ids travel in the query; "admin" is sent through
            // the sign-in header.
            var response = site.Get("DesktopModules/SelteRo/Common/CredentialManager.aspx?product=entrytest&_tabid=1&_mid=1", "admin");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = Body(response);
            Assert.Contains("var g_dnnsfState = ", body);
            Assert.Contains("\"productCode\":\"entrytest\"", body);
            Assert.Contains("\"licensedFeatureFlags\":[]", body);
            Assert.Contains("\"licensedFeaturePackages\":[]", body);
        }

        [Fact]
        public void AdminScreensSendUsersWithoutEditRightsToLogin()
        {
            foreach (var path in new[] { "DesktopModules/SelteRo/Common/CredentialManager.aspx?product=entrytest&_tabid=1&_mid=1", "DesktopModules/EntryTest/Admin.aspx?_tabid=1&_mid=1" })
            {
                var response = site.Get(path);

                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Contains("Login", response.Headers.Location.OriginalString);
                // The login redirect carries the URL-encoded path of the original request,
                // compared without regard to case.
                Assert.Contains(HttpUtility.UrlEncode("/" + path), response.Headers.Location.OriginalString, StringComparison.OrdinalIgnoreCase);
            }
        }

        [Fact]
        public void AdminPageInitialisesForAnEditorWithNoLicensedFeature()
        {
            var response = site.Get("DesktopModules/EntryTest/Admin.aspx?_tabid=1&_mid=1&mode=iframe", "admin");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var body = Body(response);
            Assert.Contains("\"moduleId\":1", body);
            Assert.Contains("\"tabId\":1", body);
            Assert.Contains("\"isPortalAdmin\":true", body);
            Assert.Contains("\"isIframe\":true", body);
            // adminUrl keeps the tab and module ids but drops the mode=iframe part of the request.
            Assert.Contains("\"adminUrl\":\"/DesktopModules/EntryTest/Admin.aspx?_tabid=1&_mid=1\"", body);
            Assert.Contains("\"licensedFeatureFlags\":[]", body);
        }

        [Fact]
        public void ActivatePageRefusesActivation()
        {
            var body = Body(site.Get("DesktopModules/EntryTest/Activate.aspx?key=ABC-123", "admin"));

            Assert.StartsWith("activated=False;injected=True;" + LicenseStore.RefusedMessage, body);
        }

        [Fact]
        public void ModuleViewPublishesThePageStateAndBasesGetTheirServices()
        {
            var body = Body(site.Get("DesktopModules/EntryTest/Default.aspx"));

            Assert.Contains("var g_dnnsfState = ", body);
            Assert.Contains("\"tabId\":1", body);
            Assert.Contains("\"isEditor\":false", body);
            Assert.Contains("\"aliasid\":1", body);
            Assert.Contains("href=\"/DesktopModules/EntryTest/Admin.aspx?_aliasid=1&_mid=1&_tabid=1&language=en-US\"", body);
            Assert.Contains("<p id=\"injected\">True,True,True</p>", body);
        }

        [Fact]
        public void FramePolicyLetsOtherSitesFrameMarkedRequestsOnly()
        {
            HttpResponseMessage Embed(string path, string referrer)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, path);
                request.Headers.Referrer = new Uri(referrer);
                return site.Send(request);
            }

            var framed = Embed("DesktopModules/EntryTest/AppApi.ashx?method=Embed", "http://partner.example/page");
            // A marked request with a referrer from another site gets ALLOW-FROM with only the
            // referrer's origin.
            Assert.Equal("ALLOW-FROM http://partner.example/", framed.Headers.GetValues("X-Frame-Options").Single());
            // A referrer from the site itself gets no header, and neither does an unmarked method.
            Assert.False(Embed("DesktopModules/EntryTest/AppApi.ashx?method=Embed", site.Url + "page").Headers.Contains("X-Frame-Options"));
            Assert.False(Embed("DesktopModules/EntryTest/AppApi.ashx?method=Token", "http://partner.example/page").Headers.Contains("X-Frame-Options"));
        }

        [Fact]
        public void HandlerRunsOnlyWithTheAntiForgeryTokenOfItsCookie()
        {
            var tokens = Body(site.Get("DesktopModules/EntryTest/AppApi.ashx?method=Token"));
            // For a body of the form {"cookie": "C", "form": "F"}, splitting on quotes puts C at
            // index 3 and F at index 7.
            var cookie = tokens.Split('"')[3];
            var form = tokens.Split('"')[7];

            HttpResponseMessage Save(string token)
            {
                var request = new HttpRequestMessage(HttpMethod.Post, "DesktopModules/EntryTest/AppApi.ashx?method=Save");
                request.Headers.Add("Cookie", AntiForgeryConfig.CookieName + "=" + cookie);
                request.Headers.Add("RequestVerificationToken", token);
                return site.Send(request);
            }

            var saved = Save(form);
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);
            Assert.Equal("{\"saved\": true}", Body(saved));
            // Dropping the first character and adding "A" keeps the length but changes the token.
            var forged = Save(form.Substring(1) + "A");
            Assert.Equal(HttpStatusCode.Unauthorized, forged.StatusCode);
            Assert.StartsWith("Request validation failed. See <a href=\"https://docs.example\">", (string)Newtonsoft.Json.Linq.JObject.Parse(Body(forged))["error"]);
        }

        [Fact]
        public void WebApiRoutesReachTheAppControllerWithItsAttributes()
        {
            // Both the API route and the module-folder API route reach the same controller.
            var ping = site.Get("API/SelteRo/Common2/EntryTest/Ping");
            Assert.Equal(HttpStatusCode.OK, ping.StatusCode);
            Assert.Equal("none", ping.Headers.GetValues("X-Robots-Tag").Single());

            var echo = site.Send(new HttpRequestMessage(HttpMethod.Post, "DesktopModules/SelteRo/Common2/API/EntryTest/Echo") { Content = new StringContent("{raw body}", Encoding.UTF8, "text/plain") });
            Assert.Equal("\"{RAW BODY}\"", Body(echo));

            Assert.Equal(HttpStatusCode.OK, site.Get("API/SelteRo/Common2/EntryTest/Report", "admin").StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, site.Get("API/SelteRo/Common2/EntryTest/Report").StatusCode);
        }

        [Fact]
        public void AdminOnlyAccessAdmitsPortalAdministratorsOnly()
        {
            // Unlike the other tests, this one calls the access check directly, without the site.
            var portal = new PortalSettings { AdministratorRoleName = "Administrators" };
            var access = new AdminOnlyAccess();

            Assert.True(access.HasAccess(portal, new UserInfo { UserID = 2, Roles = new[] { "Administrators" } }, null, null));
            Assert.False(access.HasAccess(portal, new UserInfo { UserID = 3, Roles = new[] { "Registered Users" } }, null, null));
            Assert.False(access.HasAccess(portal, null, null, null));
            // A null portal denies access even to an administrator.
            Assert.False(access.HasAccess(null, new UserInfo { UserID = 2, Roles = new[] { "Administrators" } }, null, null));
        }

        [Fact]
        public void SchedulerClientAndUpgradeRunWithTheContainersServices()
        {
            var schedule = Body(site.Get("DesktopModules/EntryTest/AppApi.ashx?method=Schedule"));
            Assert.Contains("\"succeeded\": true", schedule);
            // TrimEnd removes any trailing slash from the folder before comparing.
            Assert.Contains("site at " + site.Folder.TrimEnd('/'), schedule);

            var upgrade = Body(site.Get("DesktopModules/EntryTest/AppApi.ashx?method=Upgrade&version=1.1.0"));
            Assert.Contains("is complete.", upgrade);
            Assert.Contains("\"steps\": \"1.0.0 1.1.0 *\"", upgrade);
            // A successful upgrade records the target version in version.txt in the app folder.
            Assert.Equal("1.1.0", File.ReadAllText(Path.Combine(site.Folder, "DesktopModules", "EntryTest", "version.txt")));

            // Running the same version again is skipped, and the static step list is unchanged.
            var again = Body(site.Get("DesktopModules/EntryTest/AppApi.ashx?method=Upgrade&version=1.1.0"));
            Assert.Contains("Upgrade skipped", again);
            Assert.Contains("\"steps\": \"1.0.0 1.1.0 *\"", again);
        }

        [Fact]
        public void AppActionAndFeatureLockBasesGetServicesAndTheLockStaysLocked()
        {
            Assert.Equal("{\"app\": true, \"lock\": true, \"unlocked\": false, \"action\": true, \"script\": true, \"context\": true}",
                Body(site.Get("DesktopModules/EntryTest/AppApi.ashx?method=Bases")));
        }
    }
}
