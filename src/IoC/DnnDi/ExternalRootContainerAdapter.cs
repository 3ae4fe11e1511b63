/*
 * Joins an internal DryIoc container to an external service collection and resolver so that both
 * can be used as one. Unkeyed registrations go to the external collection, keyed ones and keyed
 * factories to the internal container. Every resolution starts in the internal container, and
 * services it does not know are looked up in the external resolver through an unknown-service
 * rule. A small wrapper registered in the internal container holds the external resolver to use:
 * the root one at first, and a scoped one once OpenScope has run inside an open internal scope.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SelteRo.DryIoc;
using SelteRo.DryIoc.Web;

namespace SelteRo.Common2.IoC.DnnDi;

class ExternalRootContainerAdapter : IServiceCollection, IScopelessServiceResolver, IServiceLocatorResolver,
    IContainerAccessor
{
    /// <summary>
    /// Thrown from the unknown-service rule when the request runs inside an internal scope but the
    /// current wrapper's resolver reports no scope.
    /// </summary>
    private const string NoExternalScopeAvailableError =
        "No external scope available while resolving from an internal container with an open scope. Ensure an open external scope before resolving services to avoid trapping them in the external singleton scope.";

    /// <summary>
    /// Thrown by OpenScope when the internal container has no current scope.
    /// </summary>
    private const string NoInternalScopeAvailableWhenOpeningExternalScopeError =
        "No internal scope available while opening the external scope. Ensure the internal scope is setup before trying to open the external one.";

    /// <summary>
    /// Not readonly because Dispose sets it to null.
    /// </summary>
    private DryIoc.IContainer internalContainer;
    private readonly IServiceCollection externalContainer;
    private readonly IScopelessServiceResolver resolver;

    public ExternalRootContainerAdapter(IServiceCollection container, IScopelessServiceResolver resolver,
        Func<IDictionary> getHttpContextItems = null)
    {
        externalContainer = container;
        this.resolver = resolver;

        // The container injects properties and fields, routes unknown services through
        // ResolveUnknown and uses the HTTP context items delegate for scope context. The lambda is
        // re-run for each lookup, so the scope choice follows whatever wrapper is current at that
        // moment. The wrapper is registered right after this, before any resolution can reach
        // GetLazyResolver.
        internalContainer = new DryIoc.Container().WithPropertiesAndFields().With(rules =>
            rules.WithUnknownServiceResolvers(request =>
                ResolveUnknown(() =>
                {
                    //We don't want to resolve the scoped instance from the external container as it will be openend as a singleton never closed
                    //In case we using an internal scope we're opening an internal scope of the external container so it could also be closed with the internal one
                    //Otherwise we resolve externally to the internal realm

                    if (!request.IsEmpty && request.CurrentScope != null)
                        return GetLazyResolver(request).GetScope() ?? throw new Exception(NoExternalScopeAvailableError);

                    // With an empty request or no open internal scope, the root resolver given to
                    // the constructor is used.
                    return resolver;
                }, request))).WithHttpContextScopeContext(getHttpContextItems);
        
        //Register the lazy resolver
        internalContainer.Use(new LazyOpenScopeResolverWrapper
        {
            Value = resolver
        });

        
        GlobalContainer.GlobalLogger.Info(() => "Created IContainer for ExternalRootContainerAdapter.");
    }

    /// <summary>
    /// Returns the adapter itself, not the wrapped scope, so resolutions made through it still
    /// start in the internal container.
    /// </summary>
    IServiceResolver IScopelessServiceResolver.GetScope()
    {
        if (GetLazyResolver(internalContainer).GetScope() != null)
            return this;

        return null;
    }

    /// <summary>
    /// Wraps the current wrapper's resolver in a LazyScopelessServiceResolver. Its callback stores
    /// the resolver it hands back in a new wrapper, but only while an internal scope is still open.
    /// </summary>
    IServiceResolver IScopelessServiceResolver.OpenScope()
    {
        if (internalContainer.CurrentScope == null)
            throw new Exception(NoInternalScopeAvailableWhenOpeningExternalScopeError);

        //Open a scope of the actual resolver
        IScopelessServiceResolver scope =
            new LazyScopelessServiceResolver(
                internalContainer.Resolve<LazyOpenScopeResolverWrapper>().Value,
                x =>
                {
                    //When returned make sure that we're adjusting the Container's Use if we're still in OpenScope presence
                    if (internalContainer.CurrentScope != null)
                        internalContainer.Use(new LazyOpenScopeResolverWrapper { Value = x });
                });

        // Replaces the wrapper while the internal scope is open, so that later unknown-service
        // lookups in this scope see the new scoped resolver instead of the root one.
        internalContainer.Use(new LazyOpenScopeResolverWrapper
        {
            Value = scope
        });

        // The returned resolver ties the new scope to the internal container under the name
        // "httpcontext".
        return new ExternalSynchedScopeResolver(scope, internalContainer, "httpcontext");
    }

    private IScopelessServiceResolver GetLazyResolver(DryIoc.Request request)
    {
        return GetLazyResolver(internalContainer);
    }

    /// <summary>
    /// Returns null when no wrapper is registered, because the lookup uses ReturnDefault.
    /// </summary>
    private IScopelessServiceResolver GetLazyResolver(DryIoc.IContainer container)
    {
        return container.Resolve<LazyOpenScopeResolverWrapper>(DryIoc.IfUnresolved.ReturnDefault)?.Value;
    }

    DryIoc.IContainer IContainerAccessor.GetInternalContainer()
    {
        return internalContainer;
    }

    /// <summary>
    /// Mutable holder, so the resolver in use can be swapped by registering a new wrapper instance.
    /// </summary>
    private class LazyOpenScopeResolverWrapper
    {
        public IScopelessServiceResolver Value;
    }
    
    /// <summary>
    /// Keeps an existing registration. With the default useRequestScope false, the factory ends up
    /// as a Singleton in the external collection.
    /// </summary>
    public virtual void RegisterFactory<TService>(Func<DryIoc.IResolver, TService> factoryFunc, bool useRequestScope = false)
        where TService : class
    {
        RegisterFactory(typeof(TService), factoryFunc, DryIoc.IfAlreadyRegistered.Keep, useRequestScope);
    }

    public virtual void RegisterFactory<TService>(Func<DryIoc.IResolver, TService> factoryFunc, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false)
        where TService : class
    {
        RegisterFactory(typeof(TService), factoryFunc, ifAlreadyRegistered, useRequestScope);
    }

    public virtual void RegisterFactory(Type serviceType, Func<DryIoc.IResolver, object> factoryFunc, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false)
    {
        // Maps the flag to a reuse: true gives Transient, false gives Singleton.
        RegisterFactory(serviceType, factoryFunc, ifAlreadyRegistered, useRequestScope ? eIoCServiceReuse.Transient : eIoCServiceReuse.Singleton);
    }

    public virtual void RegisterFactory(Type serviceType, Func<DryIoc.IResolver, object> factoryFunc, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse = eIoCServiceReuse.Singleton)
    {
        // The external collection calls the wrapper lambda, which ignores its argument and passes
        // the internal container to the factory. The factory's own dependencies are therefore
        // resolved by internal rules and fall back to the external resolver through
        // ResolveUnknown.
        externalContainer.RegisterFactory(serviceType, _ => factoryFunc(internalContainer), ifAlreadyRegistered, reuse);
    }

    public virtual void RegisterFactory<TService, TKey>(Func<DryIoc.IResolver, TService> factoryFunc, TKey serviceKey, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false)
        where TService : class
    {
        RegisterFactory(typeof(TService), serviceKey, factoryFunc, ifAlreadyRegistered, useRequestScope ? eIoCServiceReuse.Transient : eIoCServiceReuse.Singleton);
    }
        
    /// <summary>
    /// Keyed factories are registered only in the internal container, with the key passed to
    /// RegisterDelegate.
    /// </summary>
    public virtual void RegisterFactory<TKey>(Type serviceType, TKey serviceKey, Func<DryIoc.IResolver, object> factoryFunc, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse)
    {
        DryIoc.Setup setup = null;
        // For NoReuse, disposable transients are tracked so the container that created them
        // disposes them; every other reuse gets a null setup.
        if (reuse == eIoCServiceReuse.NoReuse)
        {
            setup = DryIoc.Setup.With(
                trackDisposableTransient: true
            );
        }

        internalContainer.RegisterDelegate(serviceType, factoryFunc,
            reuse.ToReuse(), setup, ifAlreadyRegistered, serviceKey);
    }

    public virtual void RegisterInRequestScope<TService, TImplementation>(
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        where TService : class
        where TImplementation : class, TService
    {
        externalContainer.RegisterInRequestScope<TService, TImplementation>(registrationBehavior);
    }

    public virtual void RegisterInRequestScope<TService, TImplementation, TKey>(TKey serviceKey,
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        where TService : class
        where TImplementation : class, TService
    {
        RegisterInRequestScope(typeof(TService), typeof(TImplementation), serviceKey, registrationBehavior);
    }

    public virtual void RegisterInRequestScope(Type serviceType, Type implType, object serviceKey,
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
    {
        // A null key sends the registration to the external collection; any other key keeps it
        // internal with web-request reuse.
        if (serviceKey is null)
        {
            externalContainer.RegisterInRequestScope(serviceType, implType, null, registrationBehavior);
            return;
        }

        internalContainer.Register(serviceType, implType, setup: null, DryIoc.Reuse.InWebRequest, serviceKey,
            registrationBehavior);
    }

    /// <summary>
    /// Unkeyed instances go to the external collection.
    /// </summary>
    public virtual void RegisterInstance<TService>(TService instance) where TService : class
    {
        externalContainer.RegisterInstance(instance);
    }

    public virtual void RegisterInstance<TService, TKey>(TService instance, TKey serviceKey)
    {
        RegisterInstance(typeof(TService), instance, serviceKey);
    }

    public virtual void RegisterInstance(Type instanceType, object instance, object serviceKey)
    {
        // The keyed path rejects a null key instead of falling back to the external collection.
        if (serviceKey is null)
            throw new ArgumentNullException(nameof(serviceKey));

        internalContainer.UseInstance(instanceType, instance, false, false, serviceKey);
    }

    public virtual void RegisterSingleton(Type serviceType, Type implType, object serviceKey = null,
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
    {
        // Same routing as RegisterInRequestScope: null key goes external, any other key is
        // registered internally as a DryIoc singleton.
        if (serviceKey == null)
        {
            externalContainer.RegisterSingleton(serviceType, implType, null, registrationBehavior);
            return;
        }

        internalContainer.Register(serviceType, implType, setup: null, DryIoc.Reuse.Singleton, serviceKey, registrationBehavior);
    }

    public virtual void RegisterSingleton<TService, TImplementation>(
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        where TService : class
        where TImplementation : class, TService
    {
        externalContainer.RegisterSingleton<TService, TImplementation>(registrationBehavior);
    }

    /// <summary>
    /// Unlike the non-generic overload, a null key here throws instead of going to the external
    /// collection.
    /// </summary>
    public virtual void RegisterSingleton<TService, TImplementation, TKey>(TKey serviceKey,
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        where TService : class
        where TImplementation : class, TService
    {
        if (serviceKey is null)
            throw new ArgumentNullException(nameof(serviceKey));

        internalContainer.Register(typeof(TService), typeof(TImplementation), null, DryIoc.Reuse.Singleton, serviceKey,
            registrationBehavior);
    }

    /// <summary>
    /// Every transient registration ends in the external collection; none of these overloads takes
    /// a key.
    /// </summary>
    public virtual void RegisterTransient<TService, TImplementation>(
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        where TImplementation : TService
    {
        RegisterTransient(typeof(TService), typeof(TImplementation), registrationBehavior);
    }

    public virtual void RegisterTransient<TService, TImplementation>(eDisposalBehavior disposingBehavior, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        where TImplementation : TService
    {
        externalContainer.RegisterTransient<TService, TImplementation>(disposingBehavior, registrationBehavior);
    }

    public virtual void RegisterTransient(Type serviceType, Type implType,
        eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
    {
        externalContainer.RegisterTransient(serviceType, implType, registrationBehavior);
    }

    /// <summary>
    /// All resolve methods start in the internal container. When a ContainerException occurs, its
    /// details are logged, and the bare throw rethrows it with the original stack trace.
    /// </summary>
    public TService Resolve<TService>(bool defaultIfUnresolved = false)
    {
        try
        {
            return internalContainer.Resolve<TService>(ToIfUnresolved(defaultIfUnresolved));
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public TService Resolve<TService, TKey>(TKey serviceKey, bool defaultIfUnresolved = false)
    {
        try
        {
            return internalContainer.Resolve<TService>(serviceKey, ToIfUnresolved(defaultIfUnresolved));
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public object Resolve(Type serviceType, bool defaultIfUnresolved = false)
    {
        try
        {
            // The bool goes straight to DryIoc rather than through ToIfUnresolved.
            return internalContainer.Resolve(serviceType, defaultIfUnresolved);
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public object Resolve<TKey>(TKey serviceKey, Type serviceType, bool defaultIfUnresolved = false)
    {
        try
        {
            return internalContainer.Resolve(serviceType, serviceKey, ToIfUnresolved(defaultIfUnresolved));
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public object Resolve(ParameterInfo parameter, bool? defaultIfUnresolved = null)
    {
        try
        {
            return internalContainer.Resolve(parameter, defaultIfUnresolved);
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public IEnumerable<TService> ResolveMany<TService>(bool lazyEnumerable = true) where TService : class
    {
        try
        {
            // By default the result is a lazy enumerable; passing false resolves every service at
            // once into a fixed array.
            return internalContainer.ResolveMany<TService>(
                behavior: lazyEnumerable ? DryIoc.ResolveManyBehavior.AsLazyEnumerable : DryIoc.ResolveManyBehavior.AsFixedArray);
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType) where TService : class
    {
        try
        {
            return internalContainer.ResolveMany<TService>(requiredServiceType, DryIoc.ResolveManyBehavior.AsLazyEnumerable);
        }
        catch (DryIoc.ContainerException ex)
        {
            internalContainer.LogExceptionDetails(ex);
            throw;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the internal container is disposed; the external collection and resolver are left as
    /// they are.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing) return;

        internalContainer?.Dispose();
        internalContainer = null;
    }

    /// <summary>
    /// true returns default for unresolved services, false throws.
    /// </summary>
    private DryIoc.IfUnresolved ToIfUnresolved(bool defaultIfUnresolved)
    {
        return defaultIfUnresolved ? DryIoc.IfUnresolved.ReturnDefault : DryIoc.IfUnresolved.Throw;
    }

    /// <summary>
    /// Fills the properties and fields of an existing object from the internal container.
    /// </summary>
    public void ResolveAllServices(object obj)
    {
        if (obj is null)
            throw new ArgumentNullException(nameof(obj));

        internalContainer.InjectPropertiesAndFields(obj);
    }
    
    /// <summary>
    /// Clones the registry, either keeping or dropping the resolution cache, and shares the
    /// singleton scope. The scope context is passed as null, so the fork is not tied to the HTTP
    /// context items.
    /// </summary>
    internal IServiceCollection ForkContainer(bool withResolutionCache)
    {
        return new ExternalForkedContainer(internalContainer.With(internalContainer.Rules, null,
            withResolutionCache ? DryIoc.RegistrySharing.CloneButKeepCache : DryIoc.RegistrySharing.CloneAndDropCache,
            internalContainer.SingletonScope));
    }

    /// <summary>
    /// Does nothing when the external collection does not implement IDecoratableCollection.
    /// </summary>
    internal void Decorate<TService, TDecorator>()
    {
        (externalContainer as IDecoratableCollection)?.Decorate<TService, TDecorator>();
    }

    internal void Decorate<TService>(Func<IServiceProvider, TService, object> factory) where TService : class
    {
        (externalContainer as IDecoratableCollection)?.Decorate(factory);
    }

    /// <summary>
    /// Returning null tells DryIoc this rule has no factory, so the normal unresolved handling
    /// applies. Keyed requests are never forwarded to the external resolver.
    /// </summary>
    private DryIoc.Factory ResolveUnknown(Func<IServiceResolver> externalResolver, DryIoc.Request request)
    {
        //The goal of this method is to lazy-resolve dependecies in the external container from the internal one.
        //We need to resolve every unknown service against the external in the case of using external configurations to set them up
        
        if (request.ServiceKey != null)
            return null;

        //Request against the external container if not known, if available - return it
        object resultInstance = externalResolver().Resolve(request.ServiceType, true);
        // The instance above is only a probe with defaultIfUnresolved true: a null means the
        // external side does not know the type either. When a scope is required, calling
        // externalResolver can throw the no-external-scope error.
        if (resultInstance == null)
            return null;

        //Create lazy resolution
        DryIoc.Factory resultFactory = externalResolver.CreateUnknownFactory(request.ServiceType, DryIoc.Reuse.Transient, true);
        // The factory wraps the same resolver delegate with Transient reuse and is marked with
        // DoNotCache. The probe instance itself is never returned.
        return resultFactory.DoNotCache();
    }
}
