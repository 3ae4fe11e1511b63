/*
 * Provides resolution over an internal container while tying its own lifetime to that container's
 * current scope. The constructor stores the parent resolver and the container, then calls
 * OpenScope. OpenScope registers this object with the current scope, so the scope disposes it when
 * the scope ends. Every resolve call goes only to the internal container. On a ContainerException,
 * each one logs the details and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SelteRo.DryIoc;

namespace SelteRo.Common2.IoC.DnnDi
{
    /// <summary>
    /// An instance of IContainer scope used to wrap the internal or external container scopes for this library.
    /// </summary>
    internal class SynchedScopeResolver : IServiceResolver, IDisposable, IServiceLocatorResolver, IContainerAccessor
	{
        /// <summary>
        /// Used only to label log messages.
        /// </summary>
        protected readonly string containerName;
        /// <summary>
        /// Kept for subclasses: this class never resolves through it, but
        /// ExternalSynchedScopeResolver disposes it.
        /// </summary>
        protected IServiceResolver parentScopedResolver;
        protected IContainer internalContainer;
        /// <summary>
        /// Set once by Dispose(bool), so the first-call branch in subclasses runs only once.
        /// </summary>
        protected bool _disposed = false;
        
        public SynchedScopeResolver(IServiceResolver parentScopedResolver, IContainer internalContainer, string containerName)
        {
            this.parentScopedResolver = parentScopedResolver;
            this.containerName = containerName;
            this.internalContainer = internalContainer;
            // Must come last, because OpenScope reads internalContainer and containerName; its
            // returned context is discarded here.
            OpenScope();
        }
        
        protected virtual IResolverContext OpenScope()
        {
            GlobalContainer.GlobalLogger.Info(() => "Tracking the current object for disposal in the IContainer scope for " + nameof(SynchedScopeResolver) + ' ' + "with name " + containerName + ".");
            (internalContainer.CurrentScope ?? throw new Exception("No current scope was available in the internal container when opening a new container scope.")).TrackDisposable(this);
            return internalContainer;
        }

        public void Dispose()
        {
            
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Logs on every call, including repeats, before the guard.
            GlobalContainer.GlobalLogger.Info(() => "Disposing of the " + nameof(SynchedScopeResolver) + " instance " + "with name " + containerName + ".");
            if (_disposed)
            {
                return;
            }
            // The only state change here; this class releases nothing itself.
            _disposed = true;
        }

        IContainer IContainerAccessor.GetInternalContainer()
        {
            return internalContainer;
        }

        public TService Resolve<TService>(bool defaultIfUnresolved = false)
        {
            try
            {
                // Maps the flag to IfUnresolved, so with true a missing registration yields
                // default(TService) instead of throwing.
                return internalContainer.Resolve<TService>(defaultIfUnresolved ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
        }

        public TService Resolve<TService, TKey>(TKey serviceKey, bool defaultIfUnresolved = false)
        {
            try
            {
                return internalContainer.Resolve<TService>(serviceKey, defaultIfUnresolved ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                throw;
            }
        }

        public object Resolve(Type serviceType, bool defaultIfUnresolved = false)
        {
            try
            {
                // This overload takes the boolean directly, with no IfUnresolved mapping.
                return internalContainer.Resolve(serviceType, defaultIfUnresolved);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                throw;
            }
        }

        public object Resolve<TKey>(TKey serviceKey, Type serviceType, bool defaultIfUnresolved = false)
        {
            try
            {
                return internalContainer.Resolve(serviceType, serviceKey, defaultIfUnresolved ? IfUnresolved.ReturnDefault : IfUnresolved.Throw);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                throw;
            }
        }

        public object Resolve(ParameterInfo parameter, bool? defaultIfUnresolved = null)
        {
            try
            {
                // The nullable flag is passed through unchanged, leaving the null case to the
                // container.
                return internalContainer.Resolve(parameter, defaultIfUnresolved);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                throw;
            }
        }

        public IEnumerable<TService> ResolveMany<TService>(bool lazyEnumerable = true) where TService : class
        {
            try
            {
                // The null argument means no service key. With the lazy behavior, services are
                // resolved as the sequence is enumerated, so errors raised then fall outside this
                // catch and are not logged.
                return internalContainer.ResolveMany<TService>(null, lazyEnumerable ? ResolveManyBehavior.AsLazyEnumerable : ResolveManyBehavior.AsFixedArray);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                throw;
            }
        }

        public IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType) where TService : class
        {
            try
            {
                // Uses the container's default ResolveMany behavior for the required service type.
                return internalContainer.ResolveMany<TService>(requiredServiceType);
            }
            catch (ContainerException e)
            {
                internalContainer.LogExceptionDetails(e);
                throw;
            }
        }

        public void Use<TService>(TService instance)
        {
            // Puts the given instance into the internal container without the logging wrapper the
            // resolve methods use.
            internalContainer.UseInstance<TService>(instance);
        }

        public void ResolveAllServices(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            // Fills the existing object's properties and fields from the internal container,
            // instead of creating a new object.
            internalContainer.InjectPropertiesAndFields(obj);
        }
    }
}
