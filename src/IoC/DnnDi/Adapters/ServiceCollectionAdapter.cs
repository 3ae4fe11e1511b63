/*
 * Carries the project's registration contract over to the host's Microsoft service collection.
 * Each Register overload builds a ServiceDescriptor and passes it to Add, and the overloads that
 * take a key call ThrowIfKeyed first, which rejects any key that is not null. Add gathers the
 * descriptors already present for the same service type and, according to the behavior, throws,
 * removes them, skips the new one or appends it. Factory registrations are translated first:
 * ToLifetime turns reuse into a lifetime, and ToRegistrationBehavior turns IfAlreadyRegistered
 * into a behavior.
 */
using System;
using System.Linq;
using SelteRo.DryIoc;
using Microsoft.Extensions.DependencyInjection;
using MsServiceCollection = Microsoft.Extensions.DependencyInjection.IServiceCollection;

namespace SelteRo.Common2.IoC.DnnDi.Adapters
{
    /// <summary>
    /// Registers into the host's Microsoft service collection. The host knows no keys: keyed
    /// registrations belong to the internal container and are refused here. Singleton stays
    /// singleton, InRequestScope becomes scoped, Transient and NoReuse become transient. Keep (and
    /// NotSet) adds only a missing service, Replace removes the earlier ones, AppendNewImplementation
    /// adds unless that implementation is there, AppendNotKeyed always adds, Throw refuses a service
    /// already there.
    /// </summary>
    public class ServiceCollectionAdapter : IServiceCollection
    {
        /// <summary>
        /// This is the host's collection itself. Add and Remove change it in place.
        /// </summary>
        private readonly MsServiceCollection services;

        public ServiceCollectionAdapter(MsServiceCollection services)
        {
            this.services = services;
        }

        public virtual void RegisterTransient<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TImplementation : TService
        {
            // The generic overloads only pass on their type arguments to the Type-based overloads.
            RegisterTransient(typeof(TService), typeof(TImplementation), registrationBehavior);
        }

        /// <summary>
        /// The host disposes transients with the scope that resolved them whatever the behavior.
        /// </summary>
        public virtual void RegisterTransient<TService, TImplementation>(eDisposalBehavior disposalBehavior, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TImplementation : TService
        {
            RegisterTransient(typeof(TService), typeof(TImplementation), registrationBehavior);
        }

        public virtual void RegisterTransient(Type serviceType, Type implType, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        {
            // Transient overloads take no key, so no key check is needed.
            Add(new ServiceDescriptor(serviceType, implType, ServiceLifetime.Transient), registrationBehavior);
        }

        public virtual void RegisterInRequestScope<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            RegisterInRequestScope(typeof(TService), typeof(TImplementation), null, registrationBehavior);
        }

        public virtual void RegisterInRequestScope<TService, TImplementation, TKey>(TKey serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            // Any non-null key is refused, including a value-type default: a key of int 0 boxes to
            // a non-null object and throws NotSupportedException.
            RegisterInRequestScope(typeof(TService), typeof(TImplementation), serviceKey, registrationBehavior);
        }

        public virtual void RegisterInRequestScope(Type serviceType, Type implType, object serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        {
            // The check comes before Add, so a refused registration leaves the collection
            // unchanged.
            ThrowIfKeyed(serviceType, serviceKey);
            Add(new ServiceDescriptor(serviceType, implType, ServiceLifetime.Scoped), registrationBehavior);
        }

        public virtual void RegisterSingleton<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            RegisterSingleton(typeof(TService), typeof(TImplementation), null, registrationBehavior);
        }

        public virtual void RegisterSingleton<TService, TImplementation, TKey>(TKey serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService
        {
            RegisterSingleton(typeof(TService), typeof(TImplementation), serviceKey, registrationBehavior);
        }

        public virtual void RegisterSingleton(Type serviceType, Type implType, object serviceKey = null, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep)
        {
            ThrowIfKeyed(serviceType, serviceKey);
            Add(new ServiceDescriptor(serviceType, implType, ServiceLifetime.Singleton), registrationBehavior);
        }

        /// <summary>
        /// An instance replaces what is registered for its service.
        /// </summary>
        public virtual void RegisterInstance<TService>(TService instance) where TService : class
        {
            RegisterInstance(typeof(TService), instance, null);
        }

        public virtual void RegisterInstance<TService, TKey>(TService instance, TKey serviceKey)
        {
            RegisterInstance(typeof(TService), instance, serviceKey);
        }

        public virtual void RegisterInstance(Type instanceType, object instance, object serviceKey)
        {
            ThrowIfKeyed(instanceType, serviceKey);
            // The descriptor is a singleton holding the instance, and it always replaces what is
            // there. After two calls for the same service, only the second instance remains.
            Add(new ServiceDescriptor(instanceType, instance), eIoCRegistrationBehavior.Replace);
        }

        public virtual void RegisterFactory<TService>(Func<IResolver, TService> factoryFunc, bool useRequestScope = false) where TService : class
        {
            RegisterFactory(typeof(TService), factoryFunc, IfAlreadyRegistered.Keep, useRequestScope);
        }

        public virtual void RegisterFactory<TService>(Func<IResolver, TService> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class
        {
            RegisterFactory(typeof(TService), factoryFunc, ifAlreadyRegistered, useRequestScope);
        }

        public virtual void RegisterFactory<TService, TKey>(Func<IResolver, TService> factoryFunc, TKey serviceKey, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class
        {
            // The flag can only choose request scope or singleton, never transient.
            RegisterFactory(typeof(TService), serviceKey, factoryFunc, ifAlreadyRegistered, useRequestScope ? eIoCServiceReuse.InRequestScope : eIoCServiceReuse.Singleton);
        }

        public virtual void RegisterFactory(Type serviceType, Func<IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false)
        {
            RegisterFactory(serviceType, factoryFunc, ifAlreadyRegistered, useRequestScope ? eIoCServiceReuse.InRequestScope : eIoCServiceReuse.Singleton);
        }

        public virtual void RegisterFactory(Type serviceType, Func<IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse)
        {
            // The key is a null of type object, so ThrowIfKeyed lets it through.
            RegisterFactory<object>(serviceType, null, factoryFunc, ifAlreadyRegistered, reuse);
        }

        /// <summary>
        /// The factory gets no resolver (null): the callers' factories bring their own.
        /// </summary>
        public virtual void RegisterFactory<TKey>(Type serviceType, TKey serviceKey, Func<IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse = eIoCServiceReuse.Singleton)
        {
            ThrowIfKeyed(serviceType, serviceKey);
            // The host's provider, passed as the lambda's argument, is discarded, and the factory
            // always gets null. A factory descriptor has no ImplementationType.
            Add(new ServiceDescriptor(serviceType, _ => factoryFunc(null), ToLifetime(reuse)), ToRegistrationBehavior(ifAlreadyRegistered));
        }

        private void Add(ServiceDescriptor descriptor, eIoCRegistrationBehavior registrationBehavior)
        {
            // Only descriptors for exactly this service type count. An open generic and its closed
            // forms are different types here.
            var present = services.Where(d => d.ServiceType == descriptor.ServiceType).ToList();
            switch (registrationBehavior)
            {
                case eIoCRegistrationBehavior.Throw:
                    if (present.Count > 0)
                        throw new InvalidOperationException($"{descriptor.ServiceType.FullName} is already registered.");
                    break;
                case eIoCRegistrationBehavior.Replace:
                    // Every earlier descriptor for the type is removed before the new one is
                    // added. For example, three registrations leave one.
                    present.ForEach(d => services.Remove(d));
                    break;
                case eIoCRegistrationBehavior.AppendNewImplementation:
                    // Only registrations that name an implementation type are checked. Instance
                    // and factory descriptors have none, so they are always added. For example,
                    // with A present, adding A is skipped and adding B is appended.
                    if (descriptor.ImplementationType != null && present.Any(d => d.ImplementationType == descriptor.ImplementationType))
                        return;
                    break;
                case eIoCRegistrationBehavior.AppendNotKeyed:
                    // This adds even an exact duplicate.
                    break;
                default:
                    // Keep, NotSet and any unlisted value all end up here, and the first
                    // registration stays.
                    if (present.Count > 0)
                        return;
                    break;
            }

            services.Add(descriptor);
        }

        private static void ThrowIfKeyed(Type serviceType, object serviceKey)
        {
            // Only a null key passes.
            if (serviceKey != null)
                throw new NotSupportedException($"The host container has no keyed services: {serviceType.FullName} with key '{serviceKey}' belongs to the internal container.");
        }

        private static ServiceLifetime ToLifetime(eIoCServiceReuse reuse)
        {
            // Any reuse other than Singleton or InRequestScope maps to Transient.
            switch (reuse)
            {
                case eIoCServiceReuse.Singleton:
                    return ServiceLifetime.Singleton;
                case eIoCServiceReuse.InRequestScope:
                    return ServiceLifetime.Scoped;
                default:
                    return ServiceLifetime.Transient;
            }
        }

        private static eIoCRegistrationBehavior ToRegistrationBehavior(IfAlreadyRegistered ifAlreadyRegistered)
        {
            // Any IfAlreadyRegistered value not listed here becomes Keep.
            switch (ifAlreadyRegistered)
            {
                case IfAlreadyRegistered.Throw:
                    return eIoCRegistrationBehavior.Throw;
                case IfAlreadyRegistered.Replace:
                    return eIoCRegistrationBehavior.Replace;
                case IfAlreadyRegistered.AppendNewImplementation:
                    return eIoCRegistrationBehavior.AppendNewImplementation;
                case IfAlreadyRegistered.AppendNotKeyed:
                    return eIoCRegistrationBehavior.AppendNotKeyed;
                default:
                    return eIoCRegistrationBehavior.Keep;
            }
        }
    }
}
