/*
 * Gives the registration surface in four lifetime forms: transient, request scope, singleton and
 * instance, plus factories. Each form comes as generic overloads and as overloads taking a Type.
 * The keyed variants take a TKey or an object key. Behavior defaults to Keep wherever a default is
 * given.
 */
using System;
using SelteRo.DryIoc;

namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Registration contract. Keyed registrations go through the overloads that take a serviceKey;
    /// registrationBehavior and ifAlreadyRegistered decide what happens when the service is already there.
    /// </summary>
    public interface IServiceCollection
    {
        void RegisterTransient<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TImplementation : TService;
        /// <summary>
        /// The disposal behavior comes first so that this overload does not collide with the one
        /// above when only a behavior is passed.
        /// </summary>
        void RegisterTransient<TService, TImplementation>(eDisposalBehavior disposalBehavior, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TImplementation : TService;
        void RegisterTransient(Type serviceType, Type implType, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep);

        void RegisterInRequestScope<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService;
        void RegisterInRequestScope<TService, TImplementation, TKey>(TKey serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService;
        /// <summary>
        /// Unlike the singleton form, the object serviceKey here has no default, so callers must
        /// pass null explicitly when there is no key.
        /// </summary>
        void RegisterInRequestScope(Type serviceType, Type implType, object serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep);

        void RegisterSingleton<TService, TImplementation>(eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService;
        void RegisterSingleton<TService, TImplementation, TKey>(TKey serviceKey, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep) where TService : class where TImplementation : class, TService;
        void RegisterSingleton(Type serviceType, Type implType, object serviceKey = null, eIoCRegistrationBehavior registrationBehavior = eIoCRegistrationBehavior.Keep);

        /// <summary>
        /// Instance overloads take no registration behavior.
        /// </summary>
        void RegisterInstance<TService>(TService instance) where TService : class;
        void RegisterInstance<TService, TKey>(TService instance, TKey serviceKey);
        void RegisterInstance(Type instanceType, object instance, object serviceKey);

        /// <summary>
        /// The bool chooses request scope. The adapter in this program maps false to singleton.
        /// </summary>
        void RegisterFactory<TService>(Func<IResolver, TService> factoryFunc, bool useRequestScope = false) where TService : class;
        void RegisterFactory<TService>(Func<IResolver, TService> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class;
        void RegisterFactory<TService, TKey>(Func<IResolver, TService> factoryFunc, TKey serviceKey, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false) where TService : class;
        void RegisterFactory(Type serviceType, Func<IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, bool useRequestScope = false);

        /// <summary>
        /// No default for reuse: with one, a call with three arguments would match this overload
        /// and the one above.
        /// </summary>
        void RegisterFactory(Type serviceType, Func<IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse);
        /// <summary>
        /// The generic TKey lets a key of any type be passed without boxing it at the call site.
        /// </summary>
        void RegisterFactory<TKey>(Type serviceType, TKey serviceKey, Func<IResolver, object> factoryFunc, IfAlreadyRegistered ifAlreadyRegistered, eIoCServiceReuse reuse = eIoCServiceReuse.Singleton);
    }
}
