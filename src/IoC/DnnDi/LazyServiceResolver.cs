/*
 * Defers building an inner IServiceResolver until first use by wrapping its factory in a Lazy.
 * Every Resolve and ResolveMany overload forwards its arguments unchanged to that inner resolver.
 * Dispose reaches the inner resolver only if it was ever created, and it is virtual so subclasses
 * can add their own cleanup.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelteRo.Common2.IoC.DnnDi
{
    /// <summary>
    /// Purpose of this class is to delay a service resolution until its needed, used in cases where such adapter must be
    /// created but it cannot be validated that is required before of in an HTTP scope that does not really exists.
    /// </summary>
    internal class LazyServiceResolver : IServiceResolver
    {
        /// <summary>
        /// Lazy built from a Func alone is thread-safe, so the factory runs at most once even under
        /// concurrent first calls; if it throws, the exception is cached and rethrown on later
        /// calls.
        /// </summary>
        private Lazy<IServiceResolver> serviceResolver;

        public LazyServiceResolver(Func<IServiceResolver> factory)
        {
            this.serviceResolver = new Lazy<IServiceResolver>(factory);
        }

        public virtual void Dispose()
        {
            // Checking IsValueCreated keeps Dispose from running the factory only to dispose the
            // resolver it creates.
            if(serviceResolver.IsValueCreated)
                this.serviceResolver.Value.Dispose();
        }

        /// <summary>
        /// The first call to any member that reads Value builds the inner resolver.
        /// </summary>
        public TService Resolve<TService>(bool defaultIfUnresolved = false)
        {
            return serviceResolver.Value.Resolve<TService>(defaultIfUnresolved);
        }

        public TService Resolve<TService, TKey>(TKey serviceKey, bool defaultIfUnresolved = false)
        {
            return serviceResolver.Value.Resolve<TService, TKey>(serviceKey, defaultIfUnresolved);
        }

        public object Resolve(Type serviceType, bool defaultIfUnresolved = false)
        {
            return serviceResolver.Value.Resolve(serviceType, defaultIfUnresolved);
        }

        public object Resolve<TKey>(TKey serviceKey, Type serviceType, bool defaultIfUnresolved = false)
        {
            return serviceResolver.Value.Resolve<TKey>(serviceKey, serviceType, defaultIfUnresolved);
        }

        public object Resolve(ParameterInfo parameter, bool? defaultIfUnresolved = default)
        {
            return serviceResolver.Value.Resolve(parameter, defaultIfUnresolved);
        }

        public IEnumerable<TService> ResolveMany<TService>(bool lazyEnumerable = true) where TService : class
        {
            return serviceResolver.Value.ResolveMany<TService>(lazyEnumerable);
        }

        public IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType) where TService : class
        {
            return serviceResolver.Value.ResolveMany<TService>(requiredServiceType);
        }

        public override string ToString()
        {
            // Reading Value here also forces the inner resolver to be created.
            return $"{base.ToString()} for {serviceResolver.Value.ToString()}";
        }
    }
}
