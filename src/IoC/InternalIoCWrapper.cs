/*
 * Wraps one DryIoc container and serves it through the more abstract registration and resolution
 * interfaces. Each typed registration overload narrows down to a private Register or to
 * RegisterDelegate, and each one passes a reuse (singleton, web request or transient) and an
 * eIoCRegistrationBehavior or IfAlreadyRegistered policy. Each Resolve variant maps its bool flag
 * to IfUnresolved, makes one container call, and on a ContainerException logs the container's
 * details and rethrows. All members share the single container field. ForkContainer builds a new
 * wrapper over a copy of the registrations, and Dispose disposes whichever container the wrapper
 * holds.
 */
using SelteRo.Common2.Reflection;
using SelteRo.DryIoc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web.Http;

namespace SelteRo.Common2.IoC
{

    /// <summary>
    /// DryIoc `IContainer` wrapper that also implements the more abstract `IServiceResolver`, `IServiceCollection`
    /// </summary>
    internal class InternalIoCWrapper : IServiceResolver, IDisposable, IServiceCollection, IServiceLocatorResolver, IContainerAccessor
    {
        public InternalIoCWrapper(string containerName)
        {
            Name = containerName;
            // A fresh container whose rules turn on property and field injection, so resolved
            // services get their members filled in as well as their constructor arguments.
            container = new DryIoc.Container().WithPropertiesAndFields();
            GlobalContainer.GlobalLogger.Info(() => $"Creating IContainer for InternalIoCWrapper with name {Name}.");
        }

        /// <summary>
        /// Wraps a container built elsewhere, such as the copy made by ForkContainer; Dispose will
        /// still dispose it, so the wrapper takes over its lifetime.
        /// </summary>
        public InternalIoCWrapper(IContainer container, string containerName)
        {
            Name = containerName;
            this.container = container;
            GlobalContainer.GlobalLogger.Info(() => $"Creating InternalIoCWrapper with name {Name}.");
        }

        /// <summary>
        /// Implemented explicitly, so the raw container can only be reached by casting to
        /// IContainerAccessor, as the extension methods do before they work on it directly.
        /// </summary>
        IContainer IContainerAccessor.GetInternalContainer() => container;

        public InternalIoCWrapper ForkContainer(string newContainerName, bool withResolutionCache = false)
        {
            // The new container starts with a copy of the current registrations; registrations
            // added afterwards to either wrapper do not appear in the other. withResolutionCache
            // also carries over the already compiled resolutions.
            return new InternalIoCWrapper(container.WithRegistrationsCopy(withResolutionCache), newContainerName);
        }

        #region Register specs

        private void Register(Type serviceType, Type implType, IReuse reuse, object key, eIoCRegistrationBehavior registrationBehavior)
        {
            // A null setup leaves DryIoc's default setup in place; only the disposal-aware
            // RegisterTransient overload supplies its own.
            Register(serviceType, implType, setup: null, reuse, key, registrationBehavior);
        }

        private void Register(Type serviceType, Type implType, Setup setup, IReuse reuse, object key, eIoCRegistrationBehavior registrationBehavior)
        {
            container.Register(serviceType, implType, setup, reuse, key, registrationBehavior);
        }

        public virtual void RegisterTransient<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TImplementation : TService
        {
            // A null reuse leaves the choice to the container's default reuse, which in DryIoc is
            // transient unless the rules change it, and a null key makes this the unkeyed
            // registration.
            Register(typeof(TService), typeof(TImplementation), reuse: null, key: null, registrationBehavior);
        }

        public virtual void RegisterTransient(Type serviceType, Type implType, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        {
            Register(serviceType, implType, reuse: null, key: null, registrationBehavior);
        }

        /// <summary>
        /// Only two Setup flags are driven by disposalBehavior: NoTracking sets the eighth
        /// positional argument and TrackInOwnerScope sets the ninth. Any other value leaves both
        /// false, which is the same as the plain RegisterTransient.
        /// </summary>
        public virtual void RegisterTransient<TService, TImplementation>(eDisposalBehavior disposalBehavior, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TImplementation : TService
        {
            Register(typeof(TService),
                     typeof(TImplementation),
                     Setup.With(null, null, false, false, false, false, false,
                                disposalBehavior == eDisposalBehavior.NoTracking,
                                disposalBehavior == eDisposalBehavior.TrackInOwnerScope,
                                false, 0, false),
                     reuse: null, key: null, registrationBehavior);
        }

        public virtual void RegisterInRequestScope<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            // Reuse.InWebRequest keeps one instance per web request scope, so resolving this
            // service needs an open scope of that name.
            Register(typeof(TService), typeof(TImplementation), Reuse.InWebRequest, key: null, registrationBehavior);

        }

        public virtual void RegisterInRequestScope<TService, TImplementation, TKey>(TKey serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            Register(typeof(TService), typeof(TImplementation), Reuse.InWebRequest, serviceKey, registrationBehavior);
        }

        public virtual void RegisterInRequestScope(Type serviceType, Type implType, object serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        {
            Register(serviceType, implType, Reuse.InWebRequest, serviceKey, registrationBehavior);
        }

        public virtual void RegisterSingleton<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            Register(typeof(TService), typeof(TImplementation), Reuse.Singleton, key: null, registrationBehavior);
        }

        public virtual void RegisterSingleton<TService, TImplementation, TKey>(TKey serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            // The key lets several implementations of TService live side by side; the key-and-type
            // pair identifies each one when it is resolved.
            Register(typeof(TService), typeof(TImplementation), Reuse.Singleton, serviceKey, registrationBehavior);
        }

        public virtual void RegisterSingleton(Type serviceType, Type implType, object serviceKey = null, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        {
            Register(serviceType, implType, Reuse.Singleton, serviceKey, registrationBehavior);
        }

        public virtual void RegisterInstance(Type instanceType, object instance, object serviceKey)
        {
            // The existing object is stored under instanceType and serviceKey instead of a type to
            // construct; a null key makes it the unkeyed instance.
            container.UseInstance(instanceType, instance, false, false, serviceKey);
        }

        public virtual void RegisterInstance<TService>(TService instance) where TService : class
        {
            this.RegisterInstance(typeof(TService), instance, null);
        }

        public virtual void RegisterInstance<TService, TKey>(TService instance, TKey serviceKey)
        {
            this.RegisterInstance(typeof(TService), instance, serviceKey);
        }

        public virtual void RegisterFactory<TService>(Func<DryIoc.IResolver, TService> factoryFunc, bool useRequestScope = false) where TService : class
        {
            // Keep means an earlier registration for TService wins and this factory is ignored.
            RegisterFactory(factoryFunc, IfAlreadyRegistered.Keep, useRequestScope);
        }

        public virtual void RegisterFactory<TService>(Func<DryIoc.IResolver, TService> factoryFunc, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class
        {
            // A null string key makes this the unkeyed factory; the string type argument only
            // fills TKey.
            RegisterFactory<TService, string>(factoryFunc, null, ifAlreadyRegistered, useRequestScope);
        }

        public virtual void RegisterFactory<TService, TKey>(System.Func<DryIoc.IResolver, TService> factoryFunc, TKey serviceKey, DryIoc.IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class
        {
            // The bool can only choose per-request or singleton reuse; a transient factory has to
            // go through the Type-based overload with eIoCServiceReuse.
            container.RegisterDelegate(factoryFunc,
                                       useRequestScope ? Reuse.InWebRequest : Reuse.Singleton,
                                       setup: null,
                                       ifAlreadyRegistered, serviceKey);
        }

        public virtual void RegisterFactory(Type serviceType, Func<DryIoc.IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false)
        {
            // The bool maps onto the enum: true gives InRequestScope, false gives Singleton, with
            // no key.
            RegisterFactory<object>(serviceType, null, factoryFunc, ifAlreadyRegistered, useRequestScope ? eIoCServiceReuse.InRequestScope : eIoCServiceReuse.Singleton);
        }

        public virtual void RegisterFactory(Type serviceType, Func<DryIoc.IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse)
        {
            RegisterFactory<object>(serviceType, null, factoryFunc, ifAlreadyRegistered, reuse);
        }

        /// <summary>
        /// The Setup is only needed for Transient. Its eighth positional flag is set, matching the
        /// NoTracking flag in RegisterTransient, which lets the delegate be registered with a
        /// transient reuse.
        /// </summary>
        public virtual void RegisterFactory<TKey>(Type serviceType, TKey serviceKey, Func<DryIoc.IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse = eIoCServiceReuse.Singleton)
        {
            // Stays null for Singleton and InRequestScope, so DryIoc's default setup applies to
            // them.
            DryIoc.Setup setupForFactory = null;
            if (reuse == eIoCServiceReuse.Transient)
            {
                //Required for transient dependencies
                setupForFactory = DryIoc.Setup.With(null, null, false, false, false, false, false, true, false, false, 0, false);
            }

            // ToReuse converts the enum into the DryIoc reuse; the key goes last, and null
            // registers the factory without a key.
            container.RegisterDelegate(serviceType, factoryFunc, reuse.ToReuse(), setupForFactory, ifAlreadyRegistered, serviceKey);
        }
        #endregion

        #region Resolve

        /// <summary>
        /// Resolve dependency from container. If unable to resolve the service, method will return null or throw depending on <paramref name="defaultIfUnresolved"/> value: 
        /// to return default value specify <paramref name="defaultIfUnresolved"/> as <code>true</code> or to throw - as <code>false</code>.
        /// </summary>
        public virtual TService Resolve<TService>(bool defaultIfUnresolved = false)
        {
            try
            {
                // With ReturnDefault, a missing service yields default(TService), which is null
                // for reference types, instead of an exception.
                return container.Resolve<TService>(defaultIfUnresolved ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            }
            catch (ContainerException ex)
            {
                // Only ContainerException is caught and logged; any other exception from a
                // constructor or factory passes through unlogged.
                container.LogExceptionDetails(ex);
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }

        /// <summary>Resolves the service of specified type by key with specific arguments.
        /// Will return default service value if no service.The default value is likely to be <c>null</c> for reference type and new instance for value types.</summary>
        public virtual TService Resolve<TService, TKey>(TKey serviceKey, bool defaultIfUnresolved = false)
        {
            try
            {
                // A null requiredServiceType means the registration is looked up by TService
                // itself together with the key.
                return container.Resolve<TService>(serviceKey, ifUnresolved: defaultIfUnresolved ? IfUnresolved.ReturnDefault : IfUnresolved.Throw, requiredServiceType: null);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }

        public virtual object Resolve(Type serviceType, bool defaultIfUnresolved = false)
        {
            try
            {
                // This DryIoc overload takes the bool directly, where true returns null for a
                // missing service.
                return container.Resolve(serviceType, defaultIfUnresolved);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }

        public virtual object Resolve<TKey>(TKey serviceKey, Type serviceType, bool defaultIfUnresolved = false)
        {
            try
            {
                // The key and the type are matched together; a key registered under a different
                // service type will not be found.
                return container.Resolve(serviceType, serviceKey, ifUnresolved: defaultIfUnresolved ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }

        public virtual object Resolve(ParameterInfo parameter, bool? defaultIfUnresolved = null)
        {
            try
            {
                return container.Resolve(parameter, defaultIfUnresolved);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }

        /// <summary>Returns all registered services instances including all keyed registered.
        /// Does not return collection wrapper registrations like Many{TService}, Meta, Func and Lazy, because they are used 
        /// for controlling resolution result, but in general are not the resolved services.</summary>
        public virtual IEnumerable<TService> ResolveMany<TService>(bool lazyEnumerable = true) where TService : class
        {
            try
            {
                // With AsLazyEnumerable, each instance is created as the caller enumerates, so a
                // ContainerException raised then surfaces outside this try block; AsFixedArray
                // resolves every one of them here.
                return container.ResolveMany<TService>(behavior: lazyEnumerable ? ResolveManyBehavior.AsLazyEnumerable : ResolveManyBehavior.AsFixedArray);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }

        public virtual IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType) where TService : class
        {
            try
            {
                // requiredServiceType lets the items be looked up under a different registered
                // service type and returned typed as TService.
                return container.ResolveMany<TService>(requiredServiceType: requiredServiceType);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }

        /// <summary>
        /// Inject dependencies on the supplied object before calling the Initialize() method
        /// </summary>
        public void ResolveAllServices(object obj)
        {
            // A null object is a no-op, not an error.
            if (obj == null)
            {
                return;
            }

            try
            {
                // Fills the settable properties and fields of an object that already exists,
                // without constructing it again.
                container.InjectPropertiesAndFields(obj);
            }
            catch (ContainerException ex)
            {
                container.LogExceptionDetails(ex);
                throw;
            }
        }
        #endregion

        #region IDisposable members

        public virtual void Dispose()
        {
            // The null-conditional guards against a null container; a container passed to the
            // second constructor is disposed here too.
            container?.Dispose();
        }

        /// <summary>
        /// Set by both constructors; GetOrCreateAppContainer compares it with the AppContainer_
        /// name built from the application code to detect a mismatched reuse.
        /// </summary>
        public string Name { get; protected set; }

        #endregion

        /// <summary>
        /// Protected and not readonly; it is assigned only in the constructors here, and every
        /// registration and resolution goes through it.
        /// </summary>
        protected DryIoc.IContainer container;

    }
}
