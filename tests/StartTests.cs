/*
 * Checks the start that the fixture ran: every root service resolves, the API route is registered,
 * and request-scoped services live one request. Work outside a request gets a scope and an
 * HttpContext through the entry point, fake context factory or background context. A second start
 * fails and leaves the first container in place. Tests run one at a time over the same static
 * GlobalContainer, so the last test clears the exception it causes to keep J1's null check valid
 * whatever the order.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Routing;
using DotNetNuke.Common;
using DotNetNuke.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Model.Asp;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Db;
using SelteRo.Common2.Services.Logging;
using SelteRo.Common2.Services.Testing;
using Xunit;

namespace SelteRo.Common2.Tests
{
    [Collection("Site")]
    public class StartTests
    {
        /// <summary>The root services GlobalContainer registers (and those the start adds beside them).</summary>
        private static readonly string[] RootServices =
        {
            "IActivatorService", "IApiEndpointMethodService", "IAppDomainService", "IAuthenticationService", "IClientDependencyService", "IConvertService",
            "ICryptoKeyGenerator", "ICryptoService", "IDataProvider", "IDataSourceService", "IDbService", "IDesktopModulePermissionService",
            "IDesktopModuleService", "IDnnListService", "IDnnLogService", "IEventLogService", "IExceptionsService", "IFakeHttpContextFactory",
            "IFileService", "IFolderService", "IGenerateSqlService", "IGlobalsService", "IHasherService", "IHostService", "IHostingEnvironmentService",
            "IHtmlSanitizer", "IHttpFramePolicyProviderFactory", "IHttpModuleHelperFactory", "IHttpRuntimeService", "IHttpService", "IHttpServiceFactory",
            "IInternalInstallBlocker", "IJsonService", "IJwtService", "IJwtValidator", "ILicensingService", "IListService", "ILocalizationService",
            "ILoggerFactory", "ILoggingConfiguration", "IMailService", "IModuleDefinitionService", "IModulePermissionService", "IModuleService",
            "IModuleServicesFrameworkFactory", "IMyTokensService", "IMyTokensVersioner", "INavigationService", "IPaaNamespaceService", "IPackageService",
            "IParameterTokenizerFactory", "IPermissionService", "IPersistentCacheService", "IPetaPocoService", "IPlantAnAppIntegration",
            "IPortalAliasServiceWrapper", "IPortalService", "IReflectionService", "IRoleService", "IRunOnIntervalService", "ISchedulerJobService",
            "ISchedulerService", "ISearchBoostIntegrator", "IServerService", "IServicesFrameworkLoader", "ITabModulesService",
            "ITabPermissionService", "ITabService", "ITokenService", "IUserService", "IWebConfiguration", "IWebPageService", "IXmlConfigMigrator",
            "IXmlService", "IZipCompress", "IZipExtract", "IZipService", "IEventService", "IEventInvoker", "ILogger",
            "IOService", "ICacheService", "IVirtualFileSystemService", "ITemplateService", "IRenderContainerFactory", "ICredentialStoreService",
        };

        /// <summary>
        /// Searches public interfaces by simple name in two assemblies. Single fails on zero or
        /// several matches, and for IEventService only a namespace ending in "Events" counts.
        /// </summary>
        private static Type Find(string name) =>
            new[] { typeof(GlobalContainer).Assembly, typeof(SelteRo.Common.AppInfo).Assembly }.SelectMany(a => a.GetTypes())
                .Single(t => t.IsInterface && t.IsPublic && t.Name == name && (name != "IEventService" || t.Namespace.EndsWith("Events")));

        [Fact]
        public void J1_start_registers_every_service_and_the_api_route()
        {
            var root = GlobalContainer.RootProvider;
            // Collects every name whose resolution yields null, so one failure lists all missing
            // services at once.
            var missing = RootServices.Where(name => root.Resolve(Find(name), true) == null).ToList();
            Assert.Empty(missing);
            Assert.IsType<MemDbService>(root.Resolve<IDbService>());
            // Resolves services registered under string keys.
            Assert.NotNull(root.Resolve<PlantAnApp.Specs.ISpecsProviderResolver, string>("Common"));
            Assert.NotNull(root.Resolve<ILogger, string>(Constants.Global.SystemUpdatesLogger));
            Assert.Contains(RouteTable.Routes.OfType<Route>(), r => r.Url == "API/SelteRo/Common2/{controller}/{action}");
            // A null initialization exception means the start succeeded.
            Assert.Null(GlobalContainer.ContainerInitializationException);
        }

        [Fact]
        public void J2_request_scoped_services_live_one_request()
        {
            IHttpContextService first;
            IHttpFramePolicyProvider policy;
            // SiteFixture.Request sets HttpContext.Current and begins the request scope, and
            // disposing it ends both.
            using (new SiteFixture.Request())
            {
                Assert.True(GlobalContainer.IsHttpContextProviderPresent);
                first = GlobalContainer.HttpContextProvider.Resolve<IHttpContextService>();
                policy = GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProvider>();
                // Within one request, a scoped service resolves to the same instance.
                Assert.Same(policy, GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProvider>());
                Assert.Equal("127.0.0.1", first.Request.Url.Host);
            }
            // Ending the request disposes its scoped services, so using one afterwards throws
            // ObjectDisposedException.
            Assert.Throws<ObjectDisposedException>(() => first.Items);
            using (new SiteFixture.Request())
                Assert.NotSame(policy, GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProvider>());
            // With no request running, no HTTP-context provider is present.
            Assert.False(GlobalContainer.IsHttpContextProviderPresent);
        }

        [Fact]
        public void J3_work_outside_a_request_gets_a_scope_and_a_fake_context()
        {
            // Points the map path at the fixture's site before the entry point runs.
            Globals.ApplicationMapPath = SiteFixture.Site;
            IHttpFramePolicyProvider scoped;
            // The entry point creates an HttpContext whose PortalSettings item has portal id 0,
            // together with a scope of its own, so scoped resolutions repeat within it.
            using (var entry = new EntryPoint.SafeDiScopeEntryPoint(0, true))
            {
                Assert.Equal(0, ((DotNetNuke.Entities.Portals.PortalSettings)System.Web.HttpContext.Current.Items["PortalSettings"]).PortalId);
                Assert.NotNull(entry.ScopeProvider);
                scoped = GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProvider>();
                Assert.Same(scoped, GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProvider>());
                Assert.Equal("127.0.0.1", GlobalContainer.HttpContextProvider.Resolve<IHttpContextService>().Request.Url.Host);
            }
            // Disposing the entry point clears HttpContext.Current again.
            Assert.Null(System.Web.HttpContext.Current);
            using (var fake = GlobalContainer.RootProvider.Resolve<IFakeHttpContextFactory>().Create(new Uri("http://127.0.0.1/page?a=1")))
            {
                // Adds the X-Requested-With header with the value XMLHttpRequest, as the second
                // assertion checks.
                fake.AddAjaxRequestHeader();
                Assert.EndsWith("/page?a=1", System.Web.HttpContext.Current.Request.RawUrl);
                Assert.Equal("XMLHttpRequest", System.Web.HttpContext.Current.Request.Headers["X-Requested-With"]);
            }

            IHttpFramePolicyProvider background;
            using (var request = new SiteFixture.Request())
            {
                // Captures the request's context, then clears Current to act like work running off
                // the request. BeginScope still provides a scope, and Current stays null
                // afterwards.
                var context = new EntryPoint.BackgroundHttpContext(request.Context);
                System.Web.HttpContext.Current = null;
                using (context.BeginScope())
                    background = GlobalContainer.HttpContextProvider.Resolve<IHttpFramePolicyProvider>();
                Assert.Null(System.Web.HttpContext.Current);
            }
            // The entry-point scope and the background scope each gave their own instance.
            Assert.NotSame(scoped, background);
        }

        [Fact]
        public void A_second_start_throws_and_keeps_the_first_container()
        {
            var root = GlobalContainer.RootProvider;
            // Calling ConfigureServices again throws, while RootProvider stays the first container
            // and the failure is recorded.
            Assert.ThrowsAny<Exception>(() => new SelteRoStartup().ConfigureServices(new ServiceCollection()));
            Assert.Same(root, GlobalContainer.RootProvider);
            Assert.NotNull(GlobalContainer.ContainerInitializationException);
            // Clears the recorded exception through reflection so that J1's null check still holds
            // if it runs after this test.
            typeof(GlobalContainer).GetField("ContainerInitializationException", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
    }
}
