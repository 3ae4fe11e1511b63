using SelteRo.Common2.IoC;
using SelteRo.Common2.IoC.DnnDi;
using SelteRo.Common2.IoC.DnnDi.Adapters;
using SelteRo.Common2.Services.Config;
using PlantAnApp.Lib.ConfigFolder.Models;
using PlantAnApp.Specs;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.DnnDi;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.Logging;
using DotNetNuke.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace SelteRo.Common2
{
    /// <summary>
    ///     This is the Dnn Di startup class.
    ///     It will be picked up by Dnn at application start and allow us to register things in the primary container (which is
    ///     DryIOC)
    /// </summary>
    public class SelteRoStartup : IDnnStartup
    {
        /// <summary>
        ///     This is the entry point which allows us to register services in the container
        ///     We'll register our http modules too because it's easier this way (we can inject services into them)
        /// </summary>
        /// <param name="services"></param>
        public void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
        {
            // A failure here is kept on GlobalContainer before rethrowing, so it can still be
            // inspected after startup fails.
            try
            {
                // The http module is registered through the container so its constructor
                // dependencies get injected.
                var startupResolver = new LazyServiceResolver(() =>
                {
                    var startup = new InternalIoCWrapper("startup");
                    startup.RegisterSingleton<IOService, LocalIOService>();
                    startup.RegisterInstance(GlobalContainer.GlobalLogger);
                    startup.RegisterSingleton<CommonConfigLocator, CommonConfigLocator>();
                    startup.RegisterSingleton<ISpecsService<IoCServiceDefinition, CommonConfigLocator>, JsonConfigService<IoCServiceDefinition, CommonConfigLocator>>();
                    return startup;
                });
                GlobalContainer.InitializeWithExternalContainer(new GlobalContainer.Dependencies(startupResolver, disableDbLog => new Log4NetLoggerFactory(new LoggingConfiguration(), disableDbLog)), new ServiceCollectionAdapter(services), new ServiceResolverAdapter()).RegisterHttpModule<DllFixupHttpModule>();

                // Register ScopeAccessor
                services.AddSingleton<IDnnScopeAccessor, DnnScopeAccessor>();
            }
            catch (System.Exception ex)
            {
                GlobalContainer.ContainerInitializationException = ex;
                // Rethrows so startup still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Deletes SelteRo.Common2.DependencyInjection.dll from the bin folder each time the
        /// module is initialized.
        /// </summary>
        private class DllFixupHttpModule : System.Web.IHttpModule
        {
            private readonly IOService          ioService;
            private readonly IGlobalsService    globalsService;
            private readonly ILogger            logger;

            public DllFixupHttpModule(IOService ioService, IGlobalsService globalsService, ILogger logger)
            {
                this.ioService = ioService;
                this.globalsService = globalsService;
                this.logger = logger;
            }

            public void Init(System.Web.HttpApplication context)
            {
                // Init can run once per HttpApplication instance, so the deletion may be attempted
                // several times; later calls find no file and do nothing.
                this.FixupDiDllRemoval();
            }

            // Temporary solution to remove duplicate SelteRo.Common2.DependencyInjection dll
            private bool FixupDiDllRemoval()
            {
                // Any IO failure is logged and swallowed so application start is never aborted by
                // this cleanup.
                try
                {
                    var bin  = this.ioService.CombinePaths(this.globalsService.ApplicationMapPath, "bin");
                    var file = this.ioService.CombinePaths(bin, "SelteRo.Common2.DependencyInjection.dll");

                    if (this.ioService.FileExists(file))
                    {
                        this.ioService.DeleteFile(file);
                        // Returns true only when a file was found and deleted; the result is not
                        // used by Init.
                        return true;
                    }
                }
                catch (System.Exception ex)
                {
                    this.logger.Error("Failed to cleanup SelteRo.Common2.DependencyInjection.dll from bin.", ex);
                }

                return false;
            }

            public void Dispose()
            {
            }
        }
    }
}
