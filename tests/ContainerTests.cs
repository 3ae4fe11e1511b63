/*
 * Tests the dependency-injection setup, in which GlobalContainer sits on adapters over a Microsoft
 * ServiceCollection and the host provider is stored in Globals.DependencyProvider. Start repeats
 * the startup order: reset the container, initialize it over the adapters, run the host and app
 * registrations, and then build the host provider. WebRequest opens the host scope and then the
 * web-request scope, as the HTTP modules do, so request-scoped lifetimes can be checked. Each
 * instance snapshots GlobalContainer's static state and the host provider on construction and
 * restores both on dispose, because every test replaces them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using DotNetNuke.Common;
using Microsoft.Extensions.DependencyInjection;
using PlantAnApp.Lib.ConfigFolder.Models;
using PlantAnApp.Specs;
using SelteRo.Common2.IoC;
using SelteRo.Common2.IoC.DnnDi.Adapters;
using SelteRo.Common2.Reflection;
using SelteRo.Common2.Services.Logging;
using SelteRo.DryIoc;
using SelteRo.DryIoc.Web;
using Xunit;

namespace SelteRo.Common2.Tests
{
    /// <summary>
    /// The container as the start joins it: GlobalContainer over the own adapters of the host's
    /// Microsoft service collection and provider (Globals.DependencyProvider).
    /// </summary>
    [Collection("GlobalContainer")]
    public class ContainerTests : IDisposable
    {
        public interface IGreeter { }
        public class Greeter : IGreeter { }
        public class OtherGreeter : IGreeter { }
        /// <summary>
        /// Records its own disposal so tests can see whether a scope disposed it.
        /// </summary>
        public class Tracked : IGreeter, IDisposable { public bool Disposed; public void Dispose() => Disposed = true; }
        public class NeedsGreeter { public NeedsGreeter(IGreeter greeter) { Greeter = greeter; } public IGreeter Greeter { get; } }
        /// <summary>
        /// Only IGreeter is registered in the tests, so the activator is expected to use the
        /// defaults 5 and "plain" for the other parameters.
        /// </summary>
        public class Sized { public Sized(IGreeter greeter, int size = 5, string name = "plain") { Size = size; Name = name; } public int Size; public string Name; }

        public class Consumer : IoCInjectable
        {
            /// <summary>
            /// [IoCService] members are filled when the object is constructed: Greeter unkeyed,
            /// Other under key "other", and Missing left null when it cannot be resolved, because
            /// it is not required.
            /// </summary>
            public Consumer() : base(false, false) { }
            [IoCService] public IGreeter Greeter { get; set; }
            [IoCService("other")] public IGreeter Other;
            [IoCService(Required = false)] public NeedsGreeter Missing { get; set; }
        }

        public class Registrator : IServiceRegistrator
        {
            /// <summary>
            /// Adds a keyed NeedsGreeter, which PopulateContainer is expected to register when it
            /// runs this registrator from a definition.
            /// </summary>
            public void RegisterServices(IoC.IServiceCollection container) => container.RegisterSingleton<NeedsGreeter, NeedsGreeter, string>("byRegistrator");
        }

        public class Module : IHttpModule { public void Init(HttpApplication context) { } public void Dispose() { } }

        private class Specs : ISpecsService<IoCServiceDefinition, CommonConfigLocator>
        {
            private readonly IoCServiceDefinition[] definitions;
            public Specs(IoCServiceDefinition[] definitions) { this.definitions = definitions; }
            /// <summary>
            /// ToDictionary throws on duplicate Ids; Def gives each definition a fresh GUID to
            /// avoid that.
            /// </summary>
            public IDictionary<string, IoCServiceDefinition> GetDefinitions() => definitions.ToDictionary(d => d.Id);
        }

        /// <summary>As SelteRoStartup and the host do: initialize over the adapters, register, build the host provider.</summary>
        private static IServiceResolver Start(Action<IoC.IServiceCollection> register = null, Action<ServiceCollection> host = null, params IoCServiceDefinition[] definitions)
        {
            // Resetting first means each Start, including a second one in the same test, begins
            // with an empty container.
            GlobalContainer.Reset();
            // The startup provider holds only the Specs stub, which supplies the
            // IoCServiceDefinitions that the container is populated from.
            var startup = new ServiceCollection().AddSingleton<ISpecsService<IoCServiceDefinition, CommonConfigLocator>>(new Specs(definitions)).BuildServiceProvider();
            // Takes a delegate so the logger factory is built with whatever disableDbLog value
            // GlobalContainer passes in.
            var deps = new GlobalContainer.Dependencies(new ScopedServiceResolverAdapter(startup.CreateScope(), true), disableDbLog => new Log4NetLoggerFactory(new LoggingConfiguration(), disableDbLog));
            var services = new ServiceCollection();
            // Registrations made through the returned container go into services through the
            // adapter.
            var container = GlobalContainer.InitializeWithExternalContainer(deps, new ServiceCollectionAdapter(services), new ServiceResolverAdapter());
            services.AddSingleton<ILoggerFactory>(new Log4NetLoggerFactory(new LoggingConfiguration()));
            host?.Invoke(services);
            register?.Invoke(container);
            // BuildServiceProvider takes a snapshot of services, so every registration must be
            // made before this line to be visible to the host provider.
            Globals.DependencyProvider = services.BuildServiceProvider();
            return GlobalContainer.RootProvider;
        }

        /// <summary>A web request: the host's scope in the items, then the web-request scope, as the HTTP modules open them.</summary>
        private sealed class WebRequest : IDisposable
        {
            private readonly HttpContextScopeContextRequestHandler handler = new HttpContextScopeContextRequestHandler();

            public WebRequest()
            {
                HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(TextWriter.Null));
                // The host scope goes into HttpContext.Items under typeof(IServiceScope) before
                // the request scope is set up.
                HostScope = Globals.DependencyProvider.CreateScope();
                HttpContext.Current.Items[typeof(IServiceScope)] = HostScope;
                handler.SetupScopeContext(null);
                ((IScopelessServiceResolver)GlobalContainer.RootProvider).GetOrCreateScope();
            }

            public IServiceScope HostScope { get; }

            public void Dispose()
            {
                // Teardown runs in the reverse order of setup: the request scope first, then the
                // host scope, then the context.
                handler.TeardownScopeContext(null);
                HostScope.Dispose();
                HttpContext.Current = null;
            }
        }

        /// <summary>The site's started container, put back after each test (these tests start their own).</summary>
        private readonly Dictionary<System.Reflection.FieldInfo, object> started = typeof(GlobalContainer)
            .GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
            .Where(f => !f.IsLiteral && !f.IsInitOnly).ToDictionary(f => f, f => f.GetValue(null));
        /// <summary>
        /// Together with the static-field snapshot above (constant and readonly fields excluded),
        /// this captured provider is put back in Dispose.
        /// </summary>
        private readonly IServiceProvider startedProvider = Globals.DependencyProvider;

        public void Dispose()
        {
            HttpContext.Current = null;
            foreach (var field in started) field.Key.SetValue(null, field.Value);
            Globals.DependencyProvider = startedProvider;
        }

        /// <summary>
        /// The GUID Id keeps definition keys unique; ServiceKey, ContainerName and behavior stay
        /// null or NotSet unless given.
        /// </summary>
        private static IoCServiceDefinition Def<TService, TImpl>(eIoCServiceReuse reuse, string key = null, string container = null,
            eIoCRegistrationBehavior behavior = eIoCRegistrationBehavior.NotSet) =>
            new IoCServiceDefinition
            {
                Id = Guid.NewGuid().ToString(), ServiceType = typeof(TService).AssemblyQualifiedName, ImplementationType = typeof(TImpl).AssemblyQualifiedName,
                Reuse = reuse, ServiceKey = key, ContainerName = container, RegistrationBehavior = behavior,
            };

        [Fact]
        public void J4_registrations_made_at_start_resolve_from_the_root_provider()
        {
            var root = Start(c =>
            {
                c.RegisterSingleton<IGreeter, Greeter>();
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("other");
                c.RegisterHttpModule<Module>();
            });

            Assert.IsType<Greeter>(root.Resolve<IGreeter>());
            // A singleton: both resolves return one instance.
            Assert.Same(root.Resolve<IGreeter>(), root.Resolve<IGreeter>());
            Assert.IsType<OtherGreeter>(root.Resolve<IGreeter, string>("other"));
            Assert.IsType<Module>(Assert.Single(root.ResolveMany<IHttpModule>()));
            // The root provider is expected to resolve itself under the key "root".
            Assert.Same(root, root.Resolve<IServiceResolver, string>("root"));
        }

        [Fact]
        public void J5_IoCService_members_and_the_activator_services_are_filled_from_the_container()
        {
            var root = Start(c =>
            {
                c.RegisterSingleton<IGreeter, Greeter>();
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("other");
            });

            // Construction alone fills the [IoCService] members from the root container;
            // NeedsGreeter has no unkeyed registration, so Missing stays null.
            var consumer = new Consumer();
            Assert.IsType<Greeter>(consumer.Greeter);
            Assert.IsType<OtherGreeter>(consumer.Other);
            Assert.Null(consumer.Missing);
            Assert.Same(consumer.Greeter, new IoCInject<IGreeter>(false).Instance);

            // NeedsGreeter is not registered, so the activator builds it and injects the
            // registered IGreeter singleton.
            var built = root.Resolve<IActivatorService>().GetServiceOrCreateInstance<NeedsGreeter>();
            Assert.Same(consumer.Greeter, built.Greeter);
            var sized = root.Resolve<IActivatorService>().GetServiceOrCreateInstance<Sized>();
            Assert.Equal(5, sized.Size);
            Assert.Equal("plain", sized.Name);
            var reflection = root.Resolve<IReflectionService>();
            Assert.True(reflection.IsAssemblyPresent("SelteRo.Common2"));
            Assert.IsType<OtherGreeter>(reflection.CreateInstance<IGreeter>(typeof(OtherGreeter).AssemblyQualifiedName));
            using (new WebRequest())
                Assert.Same(consumer.Greeter, GlobalContainer.HttpContextProvider.Resolve<IScopedActivatorService>().GetServiceOrCreateInstance<NeedsGreeter>().Greeter);
        }

        [Fact]
        public void Registration_behaviors_apply_to_host_and_keyed_registrations()
        {
            var root = Start(c =>
            {
                c.RegisterSingleton<IGreeter, Greeter>(eIoCRegistrationBehavior.Keep);
                c.RegisterSingleton<IGreeter, OtherGreeter>(eIoCRegistrationBehavior.Keep);
                c.RegisterSingleton<IGreeter, Greeter, string>("k");
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("k", eIoCRegistrationBehavior.Keep);
                c.RegisterSingleton<IGreeter, Greeter, string>("r");
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("r", eIoCRegistrationBehavior.Replace);
                c.RegisterSingleton<IGreeter, Greeter, string>("a", eIoCRegistrationBehavior.AppendNewImplementation);
                c.RegisterSingleton<IGreeter, Greeter, string>("a", eIoCRegistrationBehavior.AppendNewImplementation);
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("a", eIoCRegistrationBehavior.AppendNewImplementation);
                // Throw behavior with an existing registration is expected to fail at once, inside
                // the registration callback.
                Assert.ThrowsAny<InvalidOperationException>(() => c.RegisterSingleton<IGreeter, OtherGreeter>(eIoCRegistrationBehavior.Throw));
                Assert.ThrowsAny<InvalidOperationException>(() => c.RegisterSingleton<IGreeter, OtherGreeter, string>("k", eIoCRegistrationBehavior.Throw));
            });

            Assert.IsType<Greeter>(root.Resolve<IGreeter>());
            // Keep leaves the first "k" registration; Replace swaps in OtherGreeter for "r"; for
            // "a", resolving gives the last appended implementation.
            Assert.IsType<Greeter>(root.Resolve<IGreeter, string>("k"));
            Assert.IsType<OtherGreeter>(root.Resolve<IGreeter, string>("r"));
            Assert.IsType<OtherGreeter>(root.Resolve<IGreeter, string>("a"));
            // ResolveMany is expected to return exactly these four implementations, in this order.
            Assert.Equal(new[] { typeof(Greeter), typeof(OtherGreeter), typeof(Greeter), typeof(OtherGreeter) },
                root.ResolveMany<IGreeter>().Select(g => g.GetType()).ToArray());

            // A second Start over a fresh container: Replace changes the unkeyed IGreeter, and
            // each AppendNotKeyed call adds one host registration, giving two.
            Start(c =>
            {
                c.RegisterSingleton<IGreeter, Greeter>();
                c.RegisterSingleton<IGreeter, OtherGreeter>(eIoCRegistrationBehavior.Replace);
                c.RegisterTransient<NeedsGreeter, NeedsGreeter>(eIoCRegistrationBehavior.AppendNotKeyed);
                c.RegisterTransient<NeedsGreeter, NeedsGreeter>(eIoCRegistrationBehavior.AppendNotKeyed);
            });
            Assert.IsType<OtherGreeter>(GlobalContainer.RootProvider.Resolve<IGreeter>());
            Assert.Equal(2, Globals.DependencyProvider.GetServices<NeedsGreeter>().Count());
        }

        [Fact]
        public void Keyed_and_unkeyed_registrations_stay_apart_unless_keyed_resolution_is_asked()
        {
            var root = Start(c =>
            {
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("other");
                c.RegisterSingleton<NeedsGreeter, NeedsGreeter, string>("needs");
                c.RegisterSingletonWithKeyedResolutionSupport<Greeter, Greeter, string>("greeter");
            });

            // Passing true returns null instead of throwing; only keyed IGreeter registrations
            // exist, so the unkeyed lookup finds none.
            Assert.Null(root.Resolve<IGreeter>(true));
            Assert.Null(root.Resolve<IGreeter, string>("missing", true));
            Assert.ThrowsAny<InvalidOperationException>(() => root.Resolve<IGreeter, string>("missing"));
            // Keyed-resolution support makes the keyed and the unkeyed resolve return one
            // singleton.
            Assert.Same(root.Resolve<Greeter, string>("greeter"), root.Resolve<Greeter>());
            // NeedsGreeter under "needs" needs an unkeyed IGreeter, which is not registered, so
            // the resolve fails.
            Assert.Throws<ContainerException>(() => root.Resolve<NeedsGreeter, string>("needs"));
        }

        [Fact]
        public void Lifetimes_singleton_transient_and_request_scope_with_disposal_at_scope_end()
        {
            var root = Start(c =>
            {
                c.RegisterTransient<IGreeter, Tracked>();
                c.RegisterInRequestScope<IDisposable, Tracked>();
                c.RegisterInRequestScope<Tracked, Tracked, string>("scoped");
                c.RegisterSingleton<Tracked, Tracked, string>("single");
                c.RegisterFactory(typeof(Tracked), "tracked", r => new Tracked(), IfAlreadyRegistered.Keep, eIoCServiceReuse.NoReuse);
            });

            Assert.NotSame(root.Resolve<IGreeter>(), root.Resolve<IGreeter>());
            Assert.Same(root.Resolve<Tracked, string>("single"), root.Resolve<Tracked, string>("single"));
            // A request-scoped service cannot be resolved from the root outside a request.
            Assert.Throws<ContainerException>(() => root.Resolve<Tracked, string>("scoped"));

            Tracked hostScoped, keyedScoped, transient, keyedTransient;
            using (new WebRequest())
            {
                var scope = GlobalContainer.HttpContextProvider;
                hostScoped = (Tracked)scope.Resolve<IDisposable>();
                keyedScoped = scope.Resolve<Tracked, string>("scoped");
                transient = (Tracked)scope.Resolve<IGreeter>();
                keyedTransient = scope.Resolve<Tracked, string>("tracked");
                Assert.NotSame(keyedTransient, scope.Resolve<Tracked, string>("tracked"));
                Assert.Same(hostScoped, scope.Resolve<IDisposable>());
                Assert.Same(keyedScoped, scope.Resolve<Tracked, string>("scoped"));
                Assert.False(hostScoped.Disposed || keyedScoped.Disposed);
            }
            // Ending the request disposes the scoped instances and also the transients resolved
            // inside it, but not the root singleton.
            Assert.True(hostScoped.Disposed && keyedScoped.Disposed && transient.Disposed && keyedTransient.Disposed);
            Assert.False(root.Resolve<Tracked, string>("single").Disposed);

            using (new WebRequest())
                Assert.NotSame(keyedScoped, GlobalContainer.HttpContextProvider.Resolve<Tracked, string>("scoped"));

            Tracked untracked;
            // A transient from a standalone InternalIoCWrapper is not tracked, so disposing the
            // wrapper leaves it undisposed.
            using (var own = new InternalIoCWrapper("own"))
            {
                own.RegisterFactory(typeof(Tracked), "t", r => new Tracked(), IfAlreadyRegistered.Keep, eIoCServiceReuse.Transient);
                untracked = own.Resolve<Tracked, string>("t");
            }
            Assert.False(untracked.Disposed);
        }

        [Fact]
        public void Factories_run_once_as_singletons_per_resolve_for_request_scope_and_by_key()
        {
            var runs = 0;
            var root = Start(c =>
            {
                c.RegisterSingleton<IGreeter, Greeter>();
                // The default factory registration behaves as a singleton: two resolves run it
                // once, so runs ends at 1.
                c.RegisterFactory(r => { runs++; return new NeedsGreeter(r.Resolve<IGreeter>()); });
                c.RegisterFactory<OtherGreeter>(r => new OtherGreeter(), useRequestScope: true);
                c.RegisterFactory<IGreeter, string>(r => new OtherGreeter(), "made", IfAlreadyRegistered.Keep);
            });

            Assert.Same(root.Resolve<NeedsGreeter>(), root.Resolve<NeedsGreeter>());
            Assert.Equal(1, runs);
            Assert.Same(root.Resolve<IGreeter>(), root.Resolve<NeedsGreeter>().Greeter);
            // A request-scoped factory resolved from the root outside any request yields a new
            // instance on each call.
            Assert.NotSame(root.Resolve<OtherGreeter>(), root.Resolve<OtherGreeter>());
            Assert.IsType<OtherGreeter>(root.Resolve<IGreeter, string>("made"));
        }

        [Fact]
        public void Unknown_services_fall_back_to_the_host_root_or_its_request_scope()
        {
            // IGreeter exists only as a scoped host registration, so resolving it falls back to
            // the host.
            var root = Start(c => c.RegisterSingleton<NeedsGreeter, NeedsGreeter, string>("needs"), host => host.AddScoped<IGreeter, Greeter>());

            // Outside a request, the keyed singleton gets its IGreeter from the host root
            // provider.
            Assert.IsType<Greeter>(root.Resolve<NeedsGreeter, string>("needs").Greeter);
            using (var request = new WebRequest())
                Assert.Same(request.HostScope.ServiceProvider.GetService<IGreeter>(), GlobalContainer.HttpContextProvider.Resolve<IGreeter>());

            using (new WebRequest())
            {
                // With the host scope and the adapter's cached entry removed from the items, the
                // fallback has no scope to use and the resolve is expected to throw.
                HttpContext.Current.Items.Remove(typeof(IServiceScope));
                HttpContext.Current.Items.Remove("SelteRo_DnnScopeAdapter_Cache");
                Assert.Throws<Exception>(() => root.Resolve<IGreeter>());
            }
        }

        [Fact]
        public void App_containers_are_kept_per_assembly_and_forks_share_singletons()
        {
            var root = Start(c =>
            {
                c.RegisterSingleton<IGreeter, Greeter>();
                c.RegisterSingleton<IGreeter, OtherGreeter, string>("other");
            });
            // Creates the app container for this assembly under the name "App"; a registration
            // made in it stays out of the root.
            var app = ((IoC.IServiceCollection)root).GetOrCreateAppContainer(GetType().Assembly, "App");
            app.RegisterSingleton<NeedsGreeter, NeedsGreeter>();

            var appResolver = root.GetAppResolver(GetType().Assembly);
            Assert.Same(app, appResolver);
            Assert.Same(app, ((IoC.IServiceCollection)root).GetOrCreateAppContainer(GetType().Assembly, "App"));
            // Asking for the same assembly's container under another name is expected to throw.
            Assert.Throws<Exception>(() => ((IoC.IServiceCollection)root).GetOrCreateAppContainer(GetType().Assembly, "Other"));
            // The app container resolves the root's registrations, including keyed ones, alongside
            // its own.
            Assert.Same(root.Resolve<IGreeter>(), appResolver.Resolve<NeedsGreeter>().Greeter);
            Assert.IsType<OtherGreeter>(appResolver.Resolve<IGreeter, string>("other"));
            Assert.NotNull(appResolver.Resolve<IActivatorService>().GetServiceOrCreateInstance<NeedsGreeter>());
            Assert.Null(root.Resolve<NeedsGreeter>(true));

            var fork = GlobalContainer.ForkContainer("fork", false, false);
            fork.RegisterSingleton<NeedsGreeter, NeedsGreeter, string>("forked");
            // A fork shares the root's singletons, while its own keyed registration stays out of
            // the root.
            Assert.Same(root.Resolve<IGreeter, string>("other"), fork.Build().Resolve<IGreeter, string>("other"));
            Assert.NotNull(fork.Build().Resolve<NeedsGreeter, string>("forked"));
            Assert.Null(root.Resolve<NeedsGreeter, string>("forked", true));
        }

        [Fact]
        public void PopulateContainer_registers_IoCServices_definitions_and_runs_registrators()
        {
            // Definitions cover an unkeyed and a keyed singleton, a request-scoped service in the
            // "httpcontext" container, a registrator, one for the "later" container, and one whose
            // service type cannot be loaded, which is expected not to stop startup.
            var root = Start(null, null,
                Def<IGreeter, Greeter>(eIoCServiceReuse.Singleton),
                Def<IGreeter, OtherGreeter>(eIoCServiceReuse.Singleton, key: "other"),
                Def<IDisposable, Tracked>(eIoCServiceReuse.InRequestScope, key: "scoped", container: "httpcontext"),
                Def<IServiceRegistrator, Registrator>(eIoCServiceReuse.Singleton),
                Def<IGreeter, Tracked>(eIoCServiceReuse.Singleton, container: "later"),
                new IoCServiceDefinition { Id = "missing", ServiceType = "No.Such.Type, Nowhere", ImplementationType = typeof(Greeter).AssemblyQualifiedName });

            Assert.IsType<Greeter>(root.Resolve<IGreeter>());
            Assert.IsType<OtherGreeter>(root.Resolve<IGreeter, string>("other"));
            // Registered by running Registrator.RegisterServices, not from a definition of its
            // own.
            Assert.NotNull(root.Resolve<NeedsGreeter, string>("byRegistrator").Greeter);
            using (new WebRequest())
                Assert.IsType<Tracked>(GlobalContainer.HttpContextProvider.Resolve<IDisposable, string>("scoped"));

            var fork = GlobalContainer.ForkContainer("later", false, false);
            // Populates only the fork from the "later" definitions with Replace, so the fork gets
            // Tracked while the root keeps Greeter.
            GlobalContainer.PopulateContainer(fork, "later", eIoCRegistrationBehavior.Replace);
            Assert.IsType<Tracked>(fork.Build().Resolve<IGreeter>());
            Assert.IsType<Greeter>(root.Resolve<IGreeter>());
        }
    }
}
