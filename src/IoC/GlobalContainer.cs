/*
 * Builds a process-wide dependency injection container over an externally supplied service
 * collection and resolver, and exposes it through static accessors. Initialization stores the
 * Dependencies, creates a logger, wraps the collection in ExternalRootContainerAdapter and
 * registers a fixed set of built-in ASP.NET and DNN services. It then loads JSON-backed service
 * definitions and registers the ones for the "root", "httpcontext", "mvc" and "webapi" container
 * names in that order, with MVC controller scanning and Web API setup placed between them. Only at
 * the end does it publish the adapter as RootProvider and install the delegates that fetch the
 * per-request scope. The loaded definitions stay in a static list for later PopulateContainer and
 * GetServiceDefinitions calls, and Reset clears the static state so that initialization can run
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;
using SelteRo.DryIoc;
using SelteRo.DryIoc.Mvc;
using SelteRo.DryIoc.WebApi;
using SelteRo.Common2.IoC.DnnDi;
using SelteRo.Common2.IoC.DnnDi.WebApi;
using SelteRo.Common2.Services;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.DotNet;
using SelteRo.Common2.Services.Events;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.IO.Zip;
using SelteRo.Common2.Services.IO.Zip.Implementation;
using SelteRo.Common2.Services.Licensing.v1;
using SelteRo.Common2.Services.Logging;
using SelteRo.Common2.Services.PlantAnApp;
using SelteRo.Common2.Services.PlantAnApp.Security;
using SelteRo.Common2.Services.Security;
using SelteRo.Common2.Services.Security.Cryptography;
using SelteRo.Common2.Services.Security.Jwt;
using SelteRo.Common2.Services.Serialization;
using SelteRo.Common2.Services.Serialization.Xml;
using SelteRo.Common2.Services.Threading;
using SelteRo.Common2.Services.Tokenization;
using SelteRo.Common2.Services.Ui;
using DotNetNuke.Web.Api;
using PlantAnApp.AI.Services;
using SelteRo.Common2.Services.Config;
using PlantAnApp.Lib.ConfigFolder.Models;
using PlantAnApp.Lib.ConfigFolder.Providers;
using PlantAnApp.Lib.ConfigFolder.Services;
using SelteRo.Common2.Services.Db;
using PlantAnApp.Lists.Services;
using PlantAnApp.Lists.Specs;
using PlantAnApp.Specs;
using ClientResourceService = SelteRo.Common2.Services.Dnn.ClientResourceService;
using SelteRo.Common2.Reflection;
using SelteRo.Common2.Providers.Dnn;
using SelteRo.Common2.Services.DataSources;
using SelteRo.Common2.Services.Installer;
using SelteRo.Common.Actions;
using SelteRo.Common.ItemDataSources;
using SelteRo.Common.Fields.Validation;
using PlantAnApp.Connectors.Specs;
// ReSharper disable InconsistentNaming
#pragma warning disable 618

namespace SelteRo.Common2.IoC
{
    public static class GlobalContainer
    {
        /// <summary>
        /// Bundles what initialization needs before the real container exists: a startup resolver,
        /// used here only to reach the service definitions, and a callback that builds logger
        /// factories.
        /// </summary>
        public class Dependencies
        {
            private readonly IServiceResolver startupResolver;
            /// <summary>
            /// The bool argument is passed straight through as disableDatabaseExceptionLogging; the
            /// MVC logger created during initialization asks for true, and GlobalLogger uses the
            /// default false.
            /// </summary>
            private Func<bool, ILoggerFactory> loggerFactoryCreator;

            /// <summary>
            /// Resolved again from the startup resolver on every read rather than cached;
            /// LoadServiceDefinitions reads it once per initialization.
            /// </summary>
            internal ISpecsService<IoCServiceDefinition, CommonConfigLocator> IocServicesSpecService =>
                startupResolver.Resolve<ISpecsService<IoCServiceDefinition, CommonConfigLocator>>();

            public Dependencies(
                IServiceResolver startupResolver, 
                Func<bool, ILoggerFactory> loggerFactoryCreator)
            {
                this.startupResolver = startupResolver;
                this.loggerFactoryCreator = loggerFactoryCreator;

            }

            /// <summary>
            /// Each call invokes the callback again, so every caller gets whatever the callback
            /// builds for that flag rather than a shared factory.
            /// </summary>
            internal ILoggerFactory CreateLoggerFactory(bool disableDatabaseExceptionLogging = false)
            {
                return loggerFactoryCreator.Invoke(disableDatabaseExceptionLogging);
            }
        }

        /// <summary>
        /// Null until InitializeWithExternalContainer creates it, which is why the guard message
        /// and ForkInternalContainer use the null-conditional operator.
        /// </summary>
        internal static ILogger GlobalLogger;
        /// <summary>
        /// When set, ThrowForUnavailableContainer attaches it as the inner exception, so callers
        /// that hit the unavailable container can see the original startup failure.
        /// </summary>
        internal static Exception ContainerInitializationException;

        /// <summary>
        /// Assigned as the very last step of initialization and cleared by Reset. Its being
        /// non-null is what the double-initialization guard checks, and RootProvider throws while
        /// it is null.
        /// </summary>
        static IServiceResolver _provider;
        /// <summary>
        /// Installed during initialization and cleared by Reset; IsHttpContextProviderPresent and
        /// HttpContextProvider invoke these delegates directly, so they are to be read only after
        /// initialization.
        /// </summary>
        private static Func<bool> _httpContextProviderIsPresent;
        private static Func<IServiceResolver> _httpContextProvider;
        /// <summary>
        /// Kept static so LoadServiceDefinitions can reach the specs service without taking a
        /// parameter.
        /// </summary>
        private static Dependencies deps;

        /// <summary>
        /// Read by GetContextItemsFunc, so it must be set before initialization. When true,
        /// HttpContextItemsFunc must also be supplied or initialization throws. Reset puts it back
        /// to false.
        /// </summary>
        public static bool DisableHttpContextScopeContext { get; set; }

        /// <summary>
        /// Consulted only when DisableHttpContextScopeContext is true; otherwise the adapter
        /// receives null for its items source.
        /// </summary>
        public static Func<IDictionary> HttpContextItemsFunc { get; set; }

        /// <summary>
        /// Never yields null: before initialization or after Reset it throws through
        /// ThrowForUnavailableContainer.
        /// </summary>
        public static IServiceResolver RootProvider => _provider ?? ThrowForUnavailableContainer();
        /// <summary>
        /// Asks the root adapter for its current scope on every read, so the answer can differ from
        /// one request or thread context to another.
        /// </summary>
        public static bool IsHttpContextProviderPresent => _httpContextProviderIsPresent();

        /// <summary>
        /// The installed delegates throw a NullReferenceException when no request scope exists, so
        /// outside a request this property raises that exception instead of returning the root
        /// provider.
        /// </summary>
        public static IServiceResolver HttpContextProvider => _httpContextProvider() ?? RootProvider;

        /// <summary>
        /// The order of the steps matters. The built-in services go in first, then the "root" and
        /// "httpcontext" definitions, then the HTTP-dependent services, then the MVC controllers
        /// with the "mvc" definitions, and finally the Web API setup with the "webapi" definitions.
        /// RootProvider stays unavailable until the last assignment, so nothing in between can
        /// resolve through it.
        /// </summary>
        public static IServiceCollection InitializeWithExternalContainer(Dependencies deps, IServiceCollection container, IScopelessServiceResolver resolver)
        {
            // Stored before the guard because LoadServiceDefinitions, further down, reads the
            // definitions through deps.
            GlobalContainer.deps = deps;
            // A second call after a successful one is rejected. Reset is the only code here that
            // clears _provider and allows another run.
            if (_provider != null)
            {
                GlobalLogger?.Error("The container was already initialized before the call from PlantAnAppStartup interface.");
                throw new Exception("The container was already initialized before the call from PlantAnAppStartup interface.");
            }

            // Uses the default flag, so database exception logging stays enabled for GlobalLogger.
            var loggerFactory = deps.CreateLoggerFactory();
            GlobalLogger = loggerFactory.CreateLogger("SelteRo.Common2");
            // May throw here, before any registration, when the default HttpContext scope handling
            // is disabled and no custom items function was provided.
            var contextItemsFunc = GetContextItemsFunc();

            // Every registration below goes through this adapter, and the same adapter object
            // becomes RootProvider at the end.
            var appContainer = new ExternalRootContainerAdapter(container, resolver, contextItemsFunc);
            // The MVC logger gets a factory built with database exception logging disabled.
            DryIocMvc.CreateMvcLogger(() => deps.CreateLoggerFactory(true));

            // Runs before any definition-driven registration, so the JSON definitions registered
            // later meet these registrations already in place. What happens then depends on each
            // definition's RegistrationBehavior.
            AddBasicAspAndDnnServices(appContainer);

            // Registers the adapter itself under IServiceResolver, both unkeyed and keyed "root",
            // so that services can take the resolver as a dependency.
            appContainer.RegisterInstance<IServiceResolver>(appContainer);
            appContainer.RegisterInstance<IServiceResolver, string>(appContainer, "root");

            // Must come after deps is set and before the first PopulateContainer call, which
            // enumerates the list this fills.
            LoadServiceDefinitions();

            PopulateContainer(appContainer, "root");
            // The "httpcontext" definitions go in before the built-in request-scoped services,
            // which are added next.
            PopulateContainer(appContainer, "httpcontext");
            AddHttpContextDependentServices(appContainer);

            AddMvcControllers(appContainer);
            PopulateContainer(appContainer, "mvc");

            SetupWebApi(appContainer, GlobalConfiguration.Configuration);
            PopulateContainer(appContainer, "webapi");

            // The per-request resolver comes from the root adapter's current scope. A missing
            // scope is logged at debug level together with whether HttpContext.Current is set, and
            // then raised as an exception rather than returned as null.
            _httpContextProvider = () =>
            {
                var httpContextProvider = (RootProvider as IScopelessServiceResolver).GetScope();

                if (httpContextProvider == null)
                {
                    GlobalLogger.Debug(() => "[DNNDI] Failed to retrive scoped ServiceProvider where HttpContext is " + (HttpContext.Current != null ? "NOT " : "") + $"null, RootProvider is {RootProvider.GetType().FullName}.");
                    throw new NullReferenceException("[DNNDI] A request scoped DI container could not be retrieved.");
                }

                return httpContextProvider;
            };

            // Unlike the delegate above, this check only compares the scope with null and never
            // throws.
            _httpContextProviderIsPresent = () => (RootProvider as IScopelessServiceResolver).GetScope() != null;

            // Published last, so RootProvider becomes available only once every registration above
            // has succeeded. An exception earlier leaves _provider null.
            _provider = appContainer;

            return appContainer;
        }

        /// <summary>
        /// Sets up the same static accessors over an adapter but registers nothing. The definition
        /// list is empty, and no logger, built-in services, controllers or Web API handler are
        /// created. It does not check whether a container was already initialized.
        /// </summary>
        public static IServiceCollection InitializeWithEmptyExternalContainer(Dependencies deps, IServiceCollection container, IScopelessServiceResolver resolver)
        {
            GlobalContainer.deps = deps;

            // An empty list rather than null, so later PopulateContainer and GetServiceDefinitions
            // calls enumerate nothing instead of failing.
            ServiceDefinitions = new List<IoCServiceDefinition>();

            var contextItemsFunc = GetContextItemsFunc();

            var appContainer = new ExternalRootContainerAdapter(container, resolver, contextItemsFunc);
            
            _httpContextProvider = () =>
            {
                var httpContextProvider = (RootProvider as IScopelessServiceResolver).GetScope();

                if (httpContextProvider == null)
                {
                    GlobalLogger.Debug(() => "[DNNDI] Failed to retrive scoped ServiceProvider where HttpContext is " + (HttpContext.Current != null ? "NOT " : "") + $"null, RootProvider is {RootProvider.GetType().FullName}.");
                    // Same scope lookup as in the full initializer, but the exception carries no
                    // custom message.
                    throw new NullReferenceException();
                }

                return httpContextProvider;
            };

            _httpContextProviderIsPresent = () => (RootProvider as IScopelessServiceResolver).GetScope() != null;


            _provider = appContainer;

            return appContainer;
        }

        /// <summary>
        /// Null before initialization and after Reset. PopulateContainer and GetServiceDefinitions
        /// enumerate it directly, so they need an initialized container.
        /// </summary>
        private static IList<IoCServiceDefinition> ServiceDefinitions;

        /// <summary>
        /// Filters by container name ignoring case, so "ROOT" matches definitions named "root".
        /// Each definition's ServiceType string is resolved again through TryGetType on every call.
        /// Definitions whose type cannot be loaded are skipped, with only a debug log.
        /// </summary>
        internal static IEnumerable<IoCServiceDefinition> GetServiceDefinitions(string containerName, Type serviceType)
        {
            return ServiceDefinitions.Where(def => def.ContainerName.Equals(containerName, StringComparison.InvariantCultureIgnoreCase))
                                     .Where(def => TryGetType(def.ServiceType, out var type) && type == serviceType);
        }

        /// <summary>
        /// Clears the provider, the scope delegates, deps, the definition list and the HttpContext
        /// flag. GlobalLogger, ContainerInitializationException and HttpContextItemsFunc keep their
        /// values.
        /// </summary>
        internal static void Reset()
        {
            _provider = null;
            _httpContextProvider = null;
            _httpContextProviderIsPresent = null;
            deps = null;
            ServiceDefinitions = null;
            DisableHttpContextScopeContext = false;
        }

        /// <summary>
        /// Declared as returning IServiceResolver so it can sit on the right of ?? in RootProvider,
        /// but every path throws.
        /// </summary>
        static IServiceResolver ThrowForUnavailableContainer()
        {   
            if (ContainerInitializationException == null)
                throw new Exception("The DI Container is not available yet.");

            throw new Exception("The DI Container is not available yet. There was an error during initialization, the inner exception contains the initial exception.", ContainerInitializationException);
        }

        /// <summary>
        /// With the flag false this returns null. With the flag true and a custom function set, it
        /// returns that function. With the flag true and no function, it throws and stops
        /// initialization.
        /// </summary>
        private static Func<IDictionary> GetContextItemsFunc()
        {
            if (!DisableHttpContextScopeContext)
                return null;

            if (HttpContextItemsFunc != null)
                return HttpContextItemsFunc;

            throw new Exception("Could not setup HttpContext container. Default initialization was disabled and the custom HttpContextItemsFunc was null.");
        }

        /// <summary>
        /// Nearly every registration passes eIoCRegistrationBehavior.Keep. The exceptions are the
        /// keyed HttpServiceOptions factories with IfAlreadyRegistered.Replace, the unkeyed ILogger
        /// with IfAlreadyRegistered.Throw and the spec resolver with AppendNewImplementation.
        /// </summary>
        private static void AddBasicAspAndDnnServices(IServiceCollection rootContainer)
        {
            rootContainer.RegisterSingleton<IHttpServiceFactory, HttpServiceFactory>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHttpService, HttpService>(eIoCRegistrationBehavior.Keep);
            // The lambda runs when HttpServiceOptions is resolved under this key, so it can use
            // IHostService even though that service is registered further down.
            rootContainer.RegisterFactory<HttpServiceOptions, string>(resolver =>
            {
                var hostSettings = resolver.Resolve<IHostService>(IfUnresolved.Throw).GetProxySettings();
                // With no proxy settings the options are returned unconfigured, without a custom
                // handler.
                if (hostSettings == null)
                {
                    return new HttpServiceOptions();
                }

                // Example: a host with server "proxy" and port 8080 yields a WebProxy for that
                // host and port, with gzip and deflate decompression on the handler.
                var webProxy = new WebProxy(hostSettings.Server, hostSettings.Port);

                // Credentials are attached only when a user name is present; an empty password is
                // passed as is.
                if (!string.IsNullOrEmpty(hostSettings.Username))
                {
                    webProxy.Credentials = new NetworkCredential(hostSettings.Username, hostSettings.Password);
                }

                return new HttpServiceOptions
                {
                    Handler = new HttpClientHandler
                    {
                        Proxy = webProxy,
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                    },
                };
            }, "DnnProxyHttpService", IfAlreadyRegistered.Replace, false);

            // A second keyed variant without proxy settings, registered under its own key, so
            // resolving one key never affects the other.
            rootContainer.RegisterFactory<HttpServiceOptions, string>(resolver =>
            {
                return new HttpServiceOptions
                {
                    Handler = new HttpClientHandler
                    {
                        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                    },
                };
            }, "AutomaticDecompressionHttpService", IfAlreadyRegistered.Replace, false);
            rootContainer.RegisterSingleton<IAppDomainService, AppDomainService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IZipService, ZipService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IZipCompress, ZipCompress>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IZipExtract, ZipExtract>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IXmlService, XmlService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHostingEnvironmentService, HostingEnvironmentService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHttpRuntimeService, HttpRuntimeService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IWebConfiguration, WebConfiguration>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IFakeHttpContextFactory, FakeHttpContextFactory>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IDataProvider, DnnDataProvider>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IExceptionsService, ExceptionsService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IGlobalsService, DnnGlobalsService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPortalService, PortalService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<INavigationService, DnnNavigationService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IServicesFrameworkLoader, ServicesFrameworkLoader>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IModuleServicesFrameworkFactory, ModuleServicesFrameworkFactory>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ITabService, TabService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ITabModulesService, TabModulesService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ITabPermissionService, TabPermissionService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IModuleService, ModuleService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IModulePermissionService, ModulePermissionService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IDesktopModulePermissionService, DesktopModulePermissionService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IRoleService, RoleService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IUserService, UserService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IDesktopModuleService, DesktopModuleService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IEventLogService, EventLogService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IDnnLogService, DnnLogService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IModuleDefinitionService, ModuleDefinitionService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPackageService, PackageService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPermissionService, PermissionService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IDbService, MsSqlService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ISchedulerService, SchedulerService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IServerService, ServerService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IWebPageService, WebPageService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHostService, HostService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IFileService, FileService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IFolderService, FolderService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPortalAliasServiceWrapper, PortalAliasService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IMailService, MailService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ITokenService, TokenService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IJwtService, JwtService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPetaPocoService, PetaPocoService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IClientDependencyService, ClientDependencyService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<Services.Events.IEventService, Services.Events.EventService>(eIoCRegistrationBehavior.Keep);
            // Resolves the registered event service and casts it with as, so the result is null if
            // that implementation does not also implement IEventInvoker.
            rootContainer.RegisterFactory<IEventInvoker>(r => r.Resolve<Services.Events.IEventService>(IfUnresolved.Throw) as IEventInvoker);
            rootContainer.RegisterSingleton<IAuthenticationService, AuthenticationService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ILocalizationService, LocalizationService>(eIoCRegistrationBehavior.Keep);
            // Open generic registration: each ILocalizationService<T> requested is served by the
            // matching LocalizationService<T>.
            rootContainer.RegisterSingleton(typeof(ILocalizationService<>), typeof(LocalizationService<>), null, eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<CommonConfigLocator, CommonConfigLocator>(eIoCRegistrationBehavior.Keep);
            // Open generic mapping from ISpecsService<TSpec, TLocator> to the JSON config service,
            // so each closed pair of arguments gets its own singleton.
            rootContainer.RegisterSingleton(typeof(ISpecsService<,>), 
                                            typeof(SelteRo.Common2.Services.Config.JsonConfigService<,>), 
                                            null, 
                                            eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton(typeof(IConfigConditionsFactory<>), typeof(ConfigConditionsFactory<>), null, eIoCRegistrationBehavior.Keep);

            // Keyed "Common", the same key AddCommonSpecProviders uses for its providers.
            rootContainer.RegisterSingleton<ISpecsProviderResolver, RegisteredServicesSpecsProviderResolver, string>("Common", eIoCRegistrationBehavior.AppendNewImplementation);
            AddCommonSpecProviders(rootContainer);

            rootContainer.RegisterSingleton<IListService, ListService>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<IGenerateSqlService, GenerateSqlService>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<IDnnListService, DnnListService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IConvertService, ConvertService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IRunOnIntervalService, RunOnIntervalService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IJsonService, JsonService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ICryptoService, CryptoService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHasherService, HasherService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ICryptoKeyGenerator, CryptoKeyGenerator>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ILicensingService, RegCoreV3LicensingAdapter>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<ILoggingConfiguration, LoggingConfiguration>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ILoggerFactory, Log4NetLoggerFactory>(eIoCRegistrationBehavior.Keep);
            // Unkeyed loggers resolved from the container use the same category as GlobalLogger.
            rootContainer.RegisterFactory<ILogger>(r => r.Resolve<ILoggerFactory>().CreateLogger("SelteRo.Common2"), IfAlreadyRegistered.Throw, false);

            rootContainer.RegisterSingleton<IPersistentCacheService, PersistentCacheService>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<IParameterTokenizerFactory, ParameterTokenizerFactoryWrapper>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IXmlConfigMigrator, XmlConfigMigrator>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<IJwtValidator, JwtValidator>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<IHttpModuleHelperFactory, HttpModuleHelperFactory>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHttpFramePolicyProviderFactory, HttpFramePolicyProviderFactory>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPlantAnAppIntegration, PlantAnAppIntegration>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ISearchBoostIntegrator, NullSearchBoostIntegrator>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IMyTokensVersioner, NullMyTokensVersioner>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IMyTokensService, NullMyTokensService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IPaaNamespaceService, NullPaaNamespaceService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IApiEndpointMethodService, NullApiEndpointMethodService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ISchedulerJobService, NullSchedulerJobService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IHtmlSanitizer, NoopHtmlSanitizer>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IDataSourceService, DataSourceService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IInternalInstallBlocker, InternalInstallBlocker>(eIoCRegistrationBehavior.Keep);

            rootContainer.RegisterSingleton<IReflectionService, ReflectionService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<IActivatorService, DefaultActivatorService>(eIoCRegistrationBehavior.Keep);

            // Services that registered classes take but nothing else registers.
            rootContainer.RegisterSingleton<IOService, LocalIOService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ICacheService, CacheService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<PlantAnApp.Filesystem.Services.IVirtualFileSystemService, PlantAnApp.Filesystem.Services.VirtualFileSystemService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ITemplateService, TemplateService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<Templating.IRenderContainerFactory, Templating.DefaultRenderContainerFactory>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterSingleton<ICredentialStoreService, CredentialStoreService>(eIoCRegistrationBehavior.Keep);
            // A separate logger keyed with the system-updates constant, created by the factory's
            // CreateSystemUpdatesLogger, so it does not collide with the unkeyed ILogger above.
            rootContainer.RegisterFactory<ILogger, string>(r => r.Resolve<ILoggerFactory>().CreateSystemUpdatesLogger(Common2.Constants.Global.Common2LoggerCategory), Common2.Constants.Global.SystemUpdatesLogger, IfAlreadyRegistered.Keep);
        }

        /// <summary>
        /// Registers the common file-based spec provider for five spec types, each under the
        /// "Common" key.
        /// </summary>
        private static void AddCommonSpecProviders(IServiceCollection rootContainer)
        {
            rootContainer.RegisterSpecProvider<ActionDefinition, CommonFilesSpecProvider<ActionDefinition>>("Common");
            rootContainer.RegisterSpecProvider<ItemDataSourceDefinition, CommonFilesSpecProvider<ItemDataSourceDefinition>>("Common");
            rootContainer.RegisterSpecProvider<ListSourceSpec, CommonFilesSpecProvider<ListSourceSpec>>("Common");
            rootContainer.RegisterSpecProvider<ValidatorDefinition, CommonFilesSpecProvider<ValidatorDefinition>>("Common");
            rootContainer.RegisterSpecProvider<ConnectorTypeDefinition, CommonFilesSpecProvider<ConnectorTypeDefinition>>("Common");
        }

        /// <summary>
        /// Normalizes each definition in place before storing it. A blank or whitespace
        /// ContainerName becomes "root", and a blank or whitespace ServiceKey becomes null.
        /// Example: a definition with ContainerName "" and ServiceKey " " ends up in "root" and is
        /// registered without a key.
        /// </summary>
        private static void LoadServiceDefinitions()
        {
            ServiceDefinitions = deps.IocServicesSpecService.GetDefinitions()
                                     .Values
                                     .Select(item =>
                                     {
                                         if (string.IsNullOrWhiteSpace(item.ContainerName))
                                         {
                                             item.ContainerName = Constants.RootContainerName;
                                         }

                                         item.ServiceKey = string.IsNullOrWhiteSpace(item.ServiceKey) ? null : item.ServiceKey;

                                         return item;
                                     })
                                     .ToList();
        }

        /// <summary>
        /// Request-scoped services that need the current HTTP request. They are registered after
        /// the "httpcontext" definitions and before the MVC and Web API steps.
        /// </summary>
        private static void AddHttpContextDependentServices(IServiceCollection rootContainer)
        {
            rootContainer.RegisterInRequestScope<IAntiForgeryService, WebFormsAntiForgeryService>(eIoCRegistrationBehavior.Keep);
            // Prefers the Web API request context from IHttpContextBaseService, which SetupWebApi
            // registers later; the lambda only runs at resolution time. Otherwise it falls back to
            // HttpContext.Current, and it yields null when neither exists.
            rootContainer.RegisterFactory<IHttpContextService>(r =>
            {
                var httpContext = r.Resolve<IHttpContextBaseService>(IfUnresolved.ReturnDefault);
                if (httpContext != null)
                {
                    return new WebApiHttpContextWrapper(httpContext);
                }

                return HttpContext.Current == null ? null : new HttpContextService(HttpContext.Current);
            }, useRequestScope: true);
            rootContainer.RegisterInRequestScope<IHttpFramePolicyProvider, HttpFramePolicyProvider>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterInRequestScope<IClientResourceService, ClientResourceService>(eIoCRegistrationBehavior.Keep);
            rootContainer.RegisterInRequestScope<IScopedActivatorService, DefaultActivatorService>(eIoCRegistrationBehavior.Keep);
        }

        /// <summary>
        /// Only assemblies whose full name starts with one of the prefixes in IsSelteRoAssembly
        /// are scanned. Each controller is registered twice: first as a transient concrete type in
        /// the inner DryIoc container with disposable tracking, then as an adapter factory. That
        /// factory replaces any earlier registration and routes through ResolveInAppContainer.
        /// </summary>
        private static void AddMvcControllers(ExternalRootContainerAdapter container)
        {
            var assemblies = DryIocMvc.GetReferencedAssemblies().Where(IsSelteRoAssembly);
            var controllerTypes = assemblies.SelectMany(DryIocMvc.SafeGetImplementationTypes).Where(DryIocMvc.IsController);
            foreach (var ctrlType in controllerTypes)
            {
                // The cast requires the adapter to implement IContainerAccessor and throws
                // InvalidCastException otherwise.
                IContainerExtensions.Register(
                    ((IContainerAccessor)container).GetInternalContainer(),
                    ctrlType,
                    ctrlType,
                    Setup.With(trackDisposableTransient: true),
                    Reuse.Transient,
                    null,
                    eIoCRegistrationBehavior.Replace);

                container.RegisterFactory(ctrlType, r => ResolveInAppContainer(container, ctrlType), IfAlreadyRegistered.Replace, eIoCServiceReuse.Transient);
            }
        }

        /// <summary>
        /// Adds the Web API request accessor and context factory, installs the request-capturing
        /// message handler on the given configuration and registers the Web API controllers.
        /// </summary>
        private static void SetupWebApi(ExternalRootContainerAdapter container, HttpConfiguration config)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            container.RegisterInRequestScope<IWebApiRequestAccessor, WebApiRequestAccessor>(eIoCRegistrationBehavior.Keep);
            // Returns null when no Web API request is being handled, which makes the
            // IHttpContextService factory fall back to HttpContext.Current.
            container.RegisterFactory<IHttpContextBaseService>(r =>
            {
                var webApiRequestAccessor = r.Resolve<IWebApiRequestAccessor>(IfUnresolved.Throw);
                if (!webApiRequestAccessor.HasRequest())
                {
                    return null;
                }

                var httpContext = webApiRequestAccessor.GetRequest().GetHttpContext();
                return new WebApiHttpContextService(httpContext);
            }, useRequestScope: true);

            // Inserted at position 0 so it runs before every other handler. The Any check stops a
            // second handler being added if this runs again against the same configuration.
            InsertRegisterRequestMessageHandler(config);

            AddWebApiControllers(container);
        }

        private static void InsertRegisterRequestMessageHandler(HttpConfiguration config)
        {
            Collection<System.Net.Http.DelegatingHandler> messageHandlers = config.ThrowIfNull().MessageHandlers;
            if (!messageHandlers.Any(h => h is SelteRoRegisterRequestWebApiMessageHandler))
            {
                messageHandlers.Insert(0, new SelteRoRegisterRequestWebApiMessageHandler());
            }
        }

        /// <summary>
        /// Follows the MVC pattern, but the inner registration uses Reuse.InWebRequest without the
        /// disposable-tracking setup, and the adapter factory is request scoped. Each request
        /// therefore gets one controller instance.
        /// </summary>
        private static void AddWebApiControllers(ExternalRootContainerAdapter container)
        {
            var assemblies = DryIocMvc.GetReferencedAssemblies().Where(IsSelteRoAssembly);
            var controllerTypes = assemblies.SelectMany(DryIocMvc.SafeGetImplementationTypes).Where(DryIocWebApi.IsController);
            foreach (var ctrlType in controllerTypes)
            {
                IContainerExtensions.Register(
                    ((IContainerAccessor)container).GetInternalContainer(),
                    ctrlType,
                    ctrlType,
                    null,
                    Reuse.InWebRequest,
                    null,
                    eIoCRegistrationBehavior.Replace);

                // The foreach variable is captured per iteration, so each factory resolves its own
                // controller type.
                container.RegisterFactory(ctrlType, r => ResolveInAppContainer(container, ctrlType), IfAlreadyRegistered.Replace, eIoCServiceReuse.InRequestScope);
            }
        }

        /// <summary>
        /// StartsWith without a comparison argument is case-sensitive and culture-sensitive, so
        /// only assemblies whose full name begins with exactly one of these three prefixes are
        /// scanned.
        /// </summary>
        private static bool IsSelteRoAssembly(System.Reflection.Assembly assembly)
        {
            return assembly.FullName.StartsWith("garvidex.") || assembly.FullName.StartsWith("SelteRo.") || assembly.FullName.StartsWith("PlantAnApp.");
        }

        /// <summary>
        /// First asks for an app-specific resolver tied to the controller's assembly, gets or
        /// creates its scope and resolves there. When there is no app resolver, no scope or a null
        /// result, it resolves from the given container itself.
        /// </summary>
        private static object ResolveInAppContainer(IServiceResolver container, Type controllerType)
        {
            var appScope = (container.GetAppResolver(controllerType.Assembly) as IScopelessServiceResolver)?.GetOrCreateScope();
            object controller = appScope?.Resolve(controllerType, true);
            if (controller == null)
            {
                controller = container.Resolve(controllerType, false);
            }

            return controller;
        }

        /// <summary>
        /// Registers every loaded definition whose container name matches, ignoring case. An
        /// override other than NotSet replaces each definition's own RegistrationBehavior. It needs
        /// ServiceDefinitions to be loaded.
        /// </summary>
        public static void PopulateContainer(IServiceCollection container, string containerName, eIoCRegistrationBehavior overrideServiceRegistrationBehavior = eIoCRegistrationBehavior.NotSet)
        {
            var containerDefinitions = ServiceDefinitions.Where(svc => svc.ContainerName.Equals(containerName, StringComparison.OrdinalIgnoreCase));
            foreach (var svcDef in containerDefinitions)
            {
                RegisterInContainer(container, svcDef, overrideServiceRegistrationBehavior);
            }
        }

        private static void RegisterInContainer(IServiceCollection container, IoCServiceDefinition serviceDef, eIoCRegistrationBehavior overrideServiceRegistrationBehavior = eIoCRegistrationBehavior.NotSet)
        {

            // A definition whose service or implementation type cannot be loaded is skipped with a
            // debug message instead of stopping the loop in PopulateContainer.
            if (!TryGetType(serviceDef.ServiceType, out var serviceType))
            {
                GlobalLogger.Debug(() => $"Could not find service interface {serviceDef.ServiceType}");
                return;
            }

            if (!TryGetType(serviceDef.ImplementationType, out var implType))
            {
                GlobalLogger.Debug(() => $"Could not find service implementation {serviceDef.ImplementationType}");
                return;
            }

            // Example: with the override left at NotSet, a definition's own behavior is used; with
            // Replace passed in, every definition in that call uses Replace.
            var registrationBehavior = overrideServiceRegistrationBehavior == eIoCRegistrationBehavior.NotSet ? serviceDef.RegistrationBehavior : overrideServiceRegistrationBehavior;
            // A definition whose service type is IServiceRegistrator is not registered at all. Its
            // implementation is created through its parameterless constructor and handed the
            // collection to register its own services, and Reuse and ServiceKey are not used.
            if (serviceType == typeof(IServiceRegistrator))
            {
                GlobalLogger.Debug(() => $"Found ServiceRegistrator {serviceDef.Id} in container '{serviceDef.ContainerName}' with implementation '{serviceDef.ImplementationType}'.");

                if (!serviceType.IsAssignableFrom(implType))
                    throw new Exception($"Could not execute service registrator of type '{implType.FullName}' because it does not implement the '{serviceType.FullName}' interface.");

                (Activator.CreateInstance(implType) as IServiceRegistrator).RegisterServices(container);
                return;
            }

            // Only these three reuse values lead to a registration; any other value leaves the
            // definition unregistered and nothing is logged.
            switch (serviceDef.Reuse)
            {
                case eIoCServiceReuse.Transient:
                    container.RegisterTransient(serviceType, implType, registrationBehavior);

                    break;

                case eIoCServiceReuse.Singleton:
                    container.RegisterSingleton(serviceType, implType, serviceDef.ServiceKey, registrationBehavior);
                    break;

                case eIoCServiceReuse.InRequestScope:
                    container.RegisterInRequestScope(serviceType, implType, serviceDef.ServiceKey, registrationBehavior);
                    break;
            }
        }

        /// <summary>
        /// Uses Type.GetType with throwOnError and ignoreCase both true, so types outside the
        /// calling assembly and core library need assembly-qualified names. Every failure is logged
        /// at debug level and returns false with type set to null.
        /// </summary>
        internal static bool TryGetType(string typeStr, out Type type)
        {
            try
            {
                type = Type.GetType(typeStr, true, true);
                // With throwOnError set, a failed lookup arrives as an exception rather than a
                // null, so the catches below handle the misses.
                return type != null;
            }
            catch (ReflectionTypeLoadException ex)
            {
                // ReflectionTypeLoadException gets its own branch so each loader exception is
                // written on its own line of the debug message.
                GlobalLogger.Debug(() => $"Unable to retrieve type {typeStr}.{Environment.NewLine}{string.Join(Environment.NewLine, ex.LoaderExceptions.Select(msg => $" LoaderException: {msg}"))}", ex);
            }
            catch (Exception e)
            {
                GlobalLogger.Debug(() => $"Unable to retrieve type {typeStr}.", e);
            }

            type = null;
            return false;
        }

        /// <summary>
        /// Forks the request-scoped resolver when withRequestScope is true, otherwise the root, and
        /// throws the same way those accessors do before initialization.
        /// </summary>
        internal static IServiceCollection ForkContainer(string newContainerName, bool withResolutionCache,
                                                            bool withRequestScope)
        {
            return ForkContainer(withRequestScope ? HttpContextProvider : RootProvider, newContainerName,
                withResolutionCache);
        }

        /// <summary>
        /// Tries the external adapter first. The internal wrapper is tried only when the base is
        /// not an ExternalRootContainerAdapter, and any other resolver type throws with its full
        /// type name.
        /// </summary>
        static IServiceCollection ForkContainer(IServiceResolver baseContainer, string newContainerName, bool withResolutionCache)
        {
            return
                ForkExternalContainer(baseContainer, newContainerName, withResolutionCache) ??
                ForkInternalContainer(baseContainer, newContainerName, withResolutionCache) ?? throw new Exception("Container not supported: " + baseContainer.GetType().FullName);
        }

        private static IServiceCollection ForkExternalContainer(IServiceResolver baseContainer, string newContainerName, bool withResolutionCache)
        {
            return (baseContainer as ExternalRootContainerAdapter)?.ForkContainer(withResolutionCache);
        }

        /// <summary>
        /// Each time this path is reached it logs an error with the current stack trace.
        /// </summary>
        private static IServiceCollection ForkInternalContainer(IServiceResolver baseContainer, string newContainerName, bool withResolutionCache)
        {
            GlobalLogger?.Error(() => $"Trying to fork an internal container.\n" + Environment.StackTrace);
            return (baseContainer as InternalIoCWrapper)?.ForkContainer(newContainerName, withResolutionCache);
        }

        /// <summary>
        /// Container names for the definition files. The first four match the literals passed to
        /// PopulateContainer during initialization, and RootContainerName is also the default
        /// LoadServiceDefinitions gives definitions with no container name.
        /// </summary>
        public static class Constants
        {
            public const string RootContainerName = "root";
            public const string HttpContextContainerName = "httpcontext";
            public const string MvcPseudoContainerName = "mvc";
            [Obsolete("Not in use in 1.21. Remove in 1.22.")]
            public const string WebApiContainerName = "webapi";
            public const string ApiAccessContainerName = "apiaccess";
            public const string DryIocHttpModuleLoaderContainerName = "dryiochttpmoduleloader";
        }
    }
}
