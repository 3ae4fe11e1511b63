using SelteRo.Common2.IoC.DnnDi;
using SelteRo.Common2.Reflection;
using SelteRo.DryIoc;
using PlantAnApp.Lib.ConfigFolder.Providers;
using PlantAnApp.Lib.ConfigFolder.Services;
using PlantAnApp.Specs;
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Http;

namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// IoC extension methods for <see cref="IServiceCollection"/>
    /// </summary>
    public static class IServiceCollectionExtensions
    {
        /// <summary>
        /// Build final implementation of <see cref="IServiceResolver"/>.
        /// </summary>
        /// <param name="container"></param>
        /// <returns></returns>
        public static IServiceResolver Build(this IServiceCollection container)
        {
            // Only the two known wrapper types count as a built resolver; any other
            // IServiceCollection implementation is rejected at runtime.
            if (container is InternalIoCWrapper internalWrapper) return internalWrapper;

            if (container is ExternalForkedContainer externalForkedWrapper) return externalForkedWrapper;

            throw new Exception($"Container not supported: {container.GetType().FullName}");
        }

        /// <summary>
        /// Registers a factory function with supplied <paramref name="serviceKey"/> and <paramref name="ifAlreadyRegistered"/> policy.
        /// </summary>
        /// <max-level>3rd party</max-level>
        public static void RegisterFactory<TService, TKey>(this IServiceCollection container, TKey serviceKey, Func<DryIoc.IResolver, TService> factoryFunc, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse = eIoCServiceReuse.Singleton)
        {
            // The lambda widens Func<IResolver, TService> to Func<IResolver, object>, as the
            // Type-based RegisterFactory requires.
            container.RegisterFactory(typeof(TService), serviceKey, (r) => factoryFunc(r), ifAlreadyRegistered, reuse);
        }


        /// <summary>
        /// Registers a factory function with supplied <paramref name="serviceType"/>, <paramref name="ifAlreadyRegistered"/> policy and <paramref name="reuse"/> strategy. It also registers a cross reference, which allows you support keyed services.
        /// This means that you can register a factory (like in separate modules) and you can force that a specific resolution uses a specific factory. From the code point of view, using a key is the same as forcing the resolution.
        /// </summary>
        /// <max-level>2nd party (max 1st level within a module)</max-level>
        public static void RegisterFactoryWithKeyedResolutionSupport<TService, TKey>(this IServiceCollection container, Func<DryIoc.IResolver, TService> factory, TKey serviceKey, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class
        {
            container.RegisterFactoryWithKeyedResolutionSupport(typeof(TService), serviceKey, r => factory(r), ifAlreadyRegistered, useRequestScope ? eIoCServiceReuse.InRequestScope : eIoCServiceReuse.Singleton);
        }

        public static void RegisterFactoryWithKeyedResolutionSupport<TKey>(this IServiceCollection container, Type serviceType, TKey serviceKey, Func<DryIoc.IResolver, object> factory, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse = eIoCServiceReuse.Singleton)
        {
            // Two registrations are made: the keyed one holds the real factory, and the unkeyed
            // one forwards to it. Both take ifAlreadyRegistered, so with Keep an earlier unkeyed
            // registration wins over the proxy.
            container.RegisterFactory(serviceType, serviceKey, factory, ifAlreadyRegistered, reuse);

            // For request scope the forwarding goes through GlobalContainer.HttpContextProvider
            // rather than r, so the keyed instance comes from the current request's resolver.
            // Otherwise it is resolved from r and throws if the key is missing.
            container.RegisterFactory(serviceType, (r) => reuse == eIoCServiceReuse.InRequestScope ? GlobalContainer.HttpContextProvider.Resolve<TKey>(serviceKey, serviceType, false) : r.Resolve(serviceType, serviceKey, IfUnresolved.Throw),
                                             ifAlreadyRegistered, reuse);
        }

        /// <summary>
        /// Registers a dependency as singleton with a key and the ability to resolve the dependency by just asking the dependency interface (without needing to specify the key).
        /// </summary>
        /// <max-level>3rd party</max-level>
        public static void RegisterSingletonWithKeyedResolutionSupport<TInterface, TImplementation, TKey>(this IServiceCollection container, TKey serviceKey)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            container.RegisterSingletonWithKeyedResolutionSupport(typeof(TInterface), typeof(TImplementation), serviceKey);
        }

        /// <summary>
        /// Registers a dependency as singleton with a key and the ability to resolve the dependency by just asking the dependency interface (without needing to specify the key).
        /// </summary>
        /// <max-level>2nd party</max-level>
        public static void RegisterSingletonWithKeyedResolutionSupport<TKey>(this IServiceCollection container, Type serviceType, Type implType, TKey serviceKey)
        {
            container.RegisterSingletonWithKeyedResolutionSupport(serviceType, implType, serviceKey, eIoCRegistrationBehavior.Keep);
        }

        /// <summary>
        /// Registers a dependency as singleton with a key and the ability to resolve the dependency by just asking the dependency interface (without needing to specify the key).
        /// </summary>
        /// <max-level>3rd party</max-level>
        public static void RegisterSingletonWithKeyedResolutionSupport<TInterface, TImplementation, TKey>(this IServiceCollection container, TKey serviceKey, eIoCRegistrationBehavior registrationBehavior)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            container.RegisterSingletonWithKeyedResolutionSupport(typeof(TInterface), typeof(TImplementation), serviceKey, registrationBehavior);
        }

        /// <summary>
        /// Registers a dependency as singleton with a key and the ability to resolve the dependency by just asking the dependency interface (without needing to specify the key).
        /// </summary>
        /// <max-level>2nd party</max-level>
        public static void RegisterSingletonWithKeyedResolutionSupport<TKey>(this IServiceCollection container, Type serviceType, Type implType, TKey serviceKey, eIoCRegistrationBehavior registrationBehavior)
        {
            // registrationBehavior only governs the unkeyed proxy. With Keep, the first module to
            // register serviceType stays the default, while every keyed registration is still
            // added.
            container.RegisterSingleton(serviceType, implType, serviceKey, eIoCRegistrationBehavior.Keep); //always register the keyed registration, but either keep or replace the other one 

            //add a proxy factory, in case there's a code path that doesn't use the serviceKey to resolve it
            container.RegisterFactory(serviceType, r => r.Resolve(serviceType, serviceKey, IfUnresolved.Throw), registrationBehavior.ToIfAlreadyRegistered(), eIoCServiceReuse.Singleton);
        }

        /// <summary>
        /// Registers a dependency as <see cref="Reuse.InWebRequest"/> (HttpContext) with a key and the ability to resolve the 
        /// dependency by just asking the dependency interface (without needing to specify the key).
        /// </summary>
        /// <max-level>3rd party</max-level>
        public static void RegisterInRequestScopeWithKeyedResolutionSupport<TInterface, TImplementation, TKey>(this IServiceCollection container, TKey serviceKey)
            where TInterface : class
            where TImplementation : class, TInterface
        {
            container.RegisterInRequestScopeWithKeyedResolutionSupport(typeof(TInterface), typeof(TImplementation), serviceKey);
        }

        /// <summary>
        /// Registers a dependency as <see cref="Reuse.InWebRequest"/> (HttpContext) with a key and the ability to resolve the 
        /// dependency by just asking the dependency interface (without needing to specify the key).
        /// </summary>
        /// <max-level>2nd party</max-level>
        public static void RegisterInRequestScopeWithKeyedResolutionSupport<TKey>(this IServiceCollection container, Type serviceType, Type implType, TKey serviceKey)
        {
            // Unlike the singleton variant, the proxy here is always registered with Keep, so the
            // first registration for serviceType stays the unkeyed default.
            container.RegisterInRequestScope(serviceType, implType, serviceKey, eIoCRegistrationBehavior.Keep); //always register the keyed registration, but either keep or replace the other one 

            //add a proxy factory, in case there's a code path that doesn't use the serviceKey to resolve it
            container.RegisterFactory(serviceType, r => GlobalContainer.HttpContextProvider.Resolve(serviceKey, serviceType, false), IfAlreadyRegistered.Keep, eIoCServiceReuse.InRequestScope);
        }

        #region HttpModules

        /// <summary>
        /// Register the <see cref="IHttpModule"/> as a <see cref="HttpApplication.Init()"/>/Init module and resolve any dependencies from the IoC container.
        /// </summary>
        public static void RegisterHttpModule<T>(this IServiceCollection serviceCollection) where T : class, IHttpModule
        {
            // Keyed by the module type's full name, so registering the same module twice keeps one
            // registration while different modules sit side by side.
            serviceCollection.RegisterSingleton<IHttpModule, T, string>(typeof(T).FullName, eIoCRegistrationBehavior.Keep);
        }
        #endregion

        #region IServiceCollection + Specs
        /// <summary>
        /// Registers an implementation of <typeparamref name="TDef"/> under <see cref="ISpecsProvider{TDef}"/>
        /// </summary>
        /// <typeparam name="TDef">Type of spec that returns it's location via <see cref="TDef.ProviderKey"/>. Used to find its provider. In the future, when providers a registered via a more public API, this could only be an interface, and no need for TDef</typeparam>
        /// <typeparam name="TImplementation">Must be a <see cref="ISpecsProvider{TDef}"/>. Note: usually is required that <typeparamref name="TDef"/> be assignable to <typeparamref name="TImplementation"/> spec type</typeparam>
        /// <param name="serviceCollection">This is usually the <see cref="AppContainer.GetOrCreate(Assembly, string)"/>. Thus, the registration is only valid in a <b>namespace</b> (between containers)</param>
        /// <param name="serviceKey">Usually, no need to specify a key here, as many providers can be registered for the same spec. To get them, use <see cref="IServiceResolver.ResolveMany{TService}(bool)"/> with <see cref="ISpecsProvider{TDef}"/>.</param>
        public static void RegisterSpecProvider<TDef, TImplementation>(this IServiceCollection serviceCollection, string serviceKey) where TDef : class, ISpec where TImplementation : class, ISpecsProvider<TDef>
        {
            // AppendNewImplementation allows several providers for the same TDef, even with an
            // equal key, and all are returned by ResolveMany.
            serviceCollection.RegisterSingleton<ISpecsProvider<TDef>, TImplementation, string>(serviceKey, eIoCRegistrationBehavior.AppendNewImplementation);
        }

        /// <summary>
        /// Registers a generic module file specification provider
        /// </summary>
        /// <typeparam name="TDef"></typeparam>
        /// <typeparam name="TLocator"></typeparam>
        /// <param name="serviceCollection"></param>
        /// <param name="serviceKey"></param>
        public static void RegisterModuleFilesSpecProvider<TDef, TLocator>(this IServiceCollection serviceCollection, string serviceKey)
            where TDef : class, ISpec
            where TLocator : ISpecsLocator
        {
            serviceCollection.RegisterSingleton<ISpecsProvider<TDef>, ModuleFilesSpecProvider<TDef, TLocator>, string>(serviceKey, eIoCRegistrationBehavior.AppendNewImplementation);
        }

        /// <summary>
        /// Registers a factory method for <typeparamref name="TDef"/> <see cref="ISpecsProvider{TDef}"/>
        /// </summary>
        /// <typeparam name="TDef">Type of spec that returns it's location via <see cref="TDef.ProviderKey"/>. Used to find its provider. In the future, when providers a registered via a more public API, this could only be an interface, and no need for TDef</typeparam>
        /// <param name="serviceCollection">This is usually the <see cref="AppContainer.GetOrCreate(Assembly, string)"/>. Thus, the registration is only valid in a <b>namespace</b> (between containers)</param>
        /// <param name="factory">The method to create the object graph</param>
        /// <param name="serviceKey">Usually, no need to specify a key here, as many providers can be registered for the same spec. To get them, use <see cref="IServiceResolver.ResolveMany{TService}(bool)"/> with <see cref="ISpecsProvider{TDef}"/>.</param>
        public static void RegisterSpecProviderFactory<TDef>(this IServiceCollection serviceCollection, Func<DryIoc.IResolver, ISpecsProvider<TDef>> factory, string serviceKey, bool useRequestScope = false) where TDef : class, ISpec
        {
            serviceCollection.RegisterFactory<ISpecsProvider<TDef>, string>(factory, serviceKey, IfAlreadyRegistered.AppendNewImplementation, useRequestScope);
        }
        #endregion IServiceCollection + Specs

        #region Controler registration
        /// <param name="serviceCollection"></param>
        /// <param name="assembliesFilter">Useful to exclude controllers that are already registered in another container</param>
        public static void RegisterMvcControllers(this IServiceCollection serviceCollection, Func<Assembly, bool> assembliesFilter, DryIoc.IReuse controllerReuse)
        {
            if (serviceCollection is IContainerAccessor containerAccessor)
                containerAccessor.GetInternalContainer().RegisterMvcControllers(assembliesFilter, controllerReuse);
        }

        public static void RegisterWebApiControllers(this IServiceCollection serviceCollection, Func<Type, bool> controllerTypesFilter)
        {
            if (serviceCollection is IContainerAccessor containerAccessor)
                containerAccessor.GetInternalContainer().RegisterWebApiControllers(GlobalConfiguration.Configuration, assembliesFilter: null, controllerTypesFilter: controllerTypesFilter);
        }
        #endregion

        /// <summary>
        /// Marked and not in use in 1.21. To be removed in 1.22.
        /// </summary>
        [Obsolete("Marked and not in use in 1.21. To be removed in 1.22.")]
        public static IServiceCollection GetOrCreateAppContainer(this IServiceCollection serviceCollection, Assembly applicationAssembly, string applicationCode, Action<AppContainerOptions> options = null)
        {
            return serviceCollection.GetOrCreateAppContainer(applicationAssembly, applicationCode);
        }

        public static IServiceCollection GetOrCreateAppContainer(this IServiceCollection serviceCollection, Assembly applicationAssembly, string applicationCode)
        {

            // Needs direct access to the DryIoc container, so only wrappers that implement
            // IContainerAccessor are supported.
            if (!(serviceCollection is IContainerAccessor containerAccessor))
            {
                throw new Exception($"Container not supported: {serviceCollection.GetType().FullName}");
            }
            IContainer container = containerAccessor.GetInternalContainer();

            string appContainerName = GetAppContainerName(applicationCode);
            IServiceResolver appResolver = container.GetAppResolver(applicationAssembly);
            // One app container per assembly: calling again returns the existing one, but only
            // when applicationCode yields the same name, otherwise it throws.
            if (appResolver != null)
            {
                if (!(appResolver is InternalIoCWrapper appWrapper))
                    throw new Exception($"The registered application resolver has unexpected type ({appResolver.GetType().FullName}) instead of {typeof(InternalIoCWrapper).FullName}.");

                if (appWrapper.Name != appContainerName)
                    throw new Exception($"The registered application container has unexpected name '{appWrapper.Name}', instead of '{appContainerName}'. This could happen if you are calling this method for the same app (@applicationAssembly) with different @applicationCode.");

                return appWrapper;
            }

            // Order matters: the wrapper registers itself first, so services inside the app
            // container can resolve IServiceResolver, and only then is it exposed to the parent
            // container.
            var appContainerWrapper = CreateAppWrapper(container, applicationAssembly, appContainerName);

            // register @this to be discoverable in it's own instance
            appContainerWrapper.RegisterInstance<IServiceResolver>(appContainerWrapper);

            // Registers a reference to this child container to be resolvable from master, but not from any of it's sibling child containers.
            // This allows us to find the master child container by just using the interface of the instance that's supposed to be registered in it.
            container.RegisterAppContainer(appContainerWrapper, appContainerName, applicationAssembly);

            // With Keep, activators the app registered itself are not overwritten.
            appContainerWrapper.RegisterSingleton<IActivatorService, DefaultActivatorService>(eIoCRegistrationBehavior.Keep);
            appContainerWrapper.RegisterInRequestScope<IScopedActivatorService, DefaultActivatorService>(eIoCRegistrationBehavior.Keep);

            return appContainerWrapper;
        }

        #region Helpers
        internal static string GetAppContainerName(string applicationCode)
        {
            return $"AppContainer_{applicationCode}";
        }

        private static InternalIoCWrapper CreateAppWrapper(IContainer parentContainer, Assembly applicationAssembly, string appContainerName)
        {
            // The child container shares the parent's scope context, so request scopes opened on
            // the parent also apply in the child.
            var appContainer = CreateChildContainer(parentContainer, applicationAssembly);

            var wrapper = new ScopelessInternalIoCWrapper(parentContainer, appContainer, appContainerName);

            // hack to resolve the IServiceResolverInternal instance, which is exposed publicly as IServiceResolver (instead of registering a 
            // IServiceResolverInternal instance, which would not work because IServiceResolverInternal's implementation type 
            // is the same with the IScopelessServiceResolver signature, which is disallowed)
            parentContainer.Register<ScopelessInternalIoCWrapper>(Made.Of(() => wrapper), Reuse.Singleton, null, IfAlreadyRegistered.Replace, appContainerName);

            return wrapper;
        }

        /// <summary>
        /// Creates a new container that uses the rules and scope context manager of the parent container.
        /// Only the scoped services will be propagated to child containers but singletons.
        /// There's no need to make use of a child container scope, unless there are some transitent disposable services 
        /// that you want too keep track of, until the scope is disposed.
        /// </summary>
        /// <param name="parentContainer"></param>
        private static IContainer CreateChildContainer(IContainer parentContainer, Assembly applicationAssembly)
        {
            GlobalContainer.GlobalLogger.Info(() => $"Creating child IContainer for application {applicationAssembly.FullName}.");

            return new DryIoc.Container(CreateRules(parentContainer.Rules, parentContainer, applicationAssembly.FullName),
                                        parentContainer.ScopeContext);
        }

        /// <summary>
        /// Removes every unknown-service resolver inherited from the parent rules before adding one
        /// fallback to the parent container. This keeps the chain one level deep instead of piling
        /// up the parent's own resolvers.
        /// </summary>
        private static DryIoc.Rules CreateRules(DryIoc.Rules existingRules, DryIoc.IContainer container, string appAssemblyName)
        {
            // Each pass removes the first entry until the array is null or empty, so the loop
            // ends.
            while (existingRules.UnknownServiceResolvers?.Length > 0)
                existingRules = existingRules.WithoutUnknownServiceResolver(existingRules.UnknownServiceResolvers[0]);

            return existingRules.WithUnknownServiceResolvers(request => container.ResolveUnknown(request, $"parent container of {appAssemblyName} app"));
        }
        #endregion Helpers
    }
}
