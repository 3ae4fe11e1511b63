/*
 * Implements IServiceResolver over a provider that derived classes supply through Provider, which
 * is read on every call; derived classes also decide what Dispose does. Lookups without a key go
 * to GetService when a default is allowed and to GetRequiredService otherwise. Keyed lookups never
 * reach the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace SelteRo.Common2.IoC.DnnDi.Adapters
{
    /// <summary>
    /// IServiceResolver over a host IServiceProvider. The host knows no keys, so keyed requests are
    /// unresolved: default when allowed, otherwise an exception.
    /// </summary>
    public abstract class ServiceProviderResolverBase : IServiceResolver
    {
        protected abstract IServiceProvider Provider { get; }

        public abstract void Dispose();

        public TService Resolve<TService>(bool defaultIfUnresolved = false)
        {
            // A null result becomes default(TService). For a value type such as int, that is 0
            // rather than a cast exception.
            return (TService)(Resolve(typeof(TService), defaultIfUnresolved) ?? default(TService));
        }

        public TService Resolve<TService, TKey>(TKey serviceKey, bool defaultIfUnresolved = false)
        {
            return (TService)(Resolve(serviceKey, typeof(TService), defaultIfUnresolved) ?? default(TService));
        }

        public object Resolve(Type serviceType, bool defaultIfUnresolved = false)
        {
            // GetRequiredService throws InvalidOperationException when the service is not
            // registered.
            return defaultIfUnresolved ? Provider.GetService(serviceType) : Provider.GetRequiredService(serviceType);
        }

        public object Resolve<TKey>(TKey serviceKey, Type serviceType, bool defaultIfUnresolved = false)
        {
            if (defaultIfUnresolved)
                return null;

            throw new InvalidOperationException($"The host container has no keyed services: cannot resolve {serviceType.FullName} with key '{serviceKey}'.");
        }

        /// <summary>
        /// Without an explicit choice, an optional parameter may stay unresolved.
        /// </summary>
        public object Resolve(ParameterInfo parameter, bool? defaultIfUnresolved = null)
        {
            // For example, an optional parameter with no explicit choice goes through GetService
            // and gets null if the service is missing.
            return Resolve(parameter.ParameterType, defaultIfUnresolved ?? parameter.IsOptional);
        }

        public IEnumerable<TService> ResolveMany<TService>(bool lazyEnumerable = true) where TService : class
        {
            return Provider.GetServices<TService>();
        }

        public IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType) where TService : class
        {
            // Cast runs lazily, so an element that is not a TService throws only when the sequence
            // is enumerated.
            return Provider.GetServices(requiredServiceType).Cast<TService>();
        }
    }
}
