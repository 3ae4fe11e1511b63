using SelteRo.Common2.IoC.DnnDi;
using SelteRo.DryIoc;
using System;

namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// IoC extension methods for <see cref="IServiceResolver"/>
    /// </summary>
    public static class IServiceResolverExtensions
    {
        public static void ResolveAllServices(this IServiceResolver serviceResolver, object obj)
        {
            if (serviceResolver is IServiceLocatorResolver locatorResolver)
                locatorResolver.ResolveAllServices(obj);
            else
                throw new Exception($"Container not supported: {serviceResolver.GetType().FullName}");
        }

        /// <summary>
        /// Retrieves the application specific container from an instance of <see cref="IServiceResolver"/>
        /// </summary>
        /// <param name="serviceResolver"></param>
        /// <param name="applicationAssembly"></param>
        /// <returns></returns>
        public static IServiceResolver GetAppResolver(this IServiceResolver serviceResolver, System.Reflection.Assembly applicationAssembly)
        {
            if (serviceResolver is IContainerAccessor containerAccessor)
                return containerAccessor.GetInternalContainer().GetAppResolver(applicationAssembly);
            else
                throw new Exception($"Container not supported: {serviceResolver.GetType().FullName}");
        }

        /// <summary>
        /// Resolve dependency from container. If unable to resolve the service, method will return null or throw depending on <paramref name="defaultIfUnresolved"/> value: 
        /// to return default value specify <paramref name="defaultIfUnresolved"/> as <code>true</code> or to throw - as <code>false</code>.
        /// </summary>
        /// <remarks>
        /// Above mandates you to check the if the returned value is null.
        /// </remarks>
        public static TImplementation Resolve<TImplementation>(this IServiceResolver serviceResolver, Type serviceType, bool defaultIfUnresolved = false)
        {
            object resolvedInstance = serviceResolver.Resolve(serviceType, defaultIfUnresolved);
            if (resolvedInstance == null)
                return default(TImplementation);
            // A null result, whether the service is unregistered or a factory returned null, gives
            // default(TImplementation). An instance of another type throws a ContainerException.
            if (resolvedInstance is TImplementation compatibleInstance)
                return compatibleInstance;
            else
                return DryIoc.Throw.For<TImplementation>(Error.RegisteredFactoryMethodResultTypesIsNotAssignableToImplementationType,
                   typeof(TImplementation), resolvedInstance.GetType());
        }

        public static DelegateFactory CreateUnknownFactory(this IServiceResolver serviceResolver, Type serviceType, IReuse reuse, bool defaultIfUnresolved, object serviceKey = null)
        {
            return CreateUnknownFactory(() => serviceResolver, serviceType, reuse, defaultIfUnresolved, serviceKey);
        }

        public static DelegateFactory CreateUnknownFactory(this Func<IServiceResolver> serviceResolver, Type serviceType, IReuse reuse, bool defaultIfUnresolved, object serviceKey = null)
        {
            // The resolver is obtained on every call rather than captured once, so a Func can
            // point to a container created later. A null key uses the unkeyed Resolve overload.
            return new DelegateFactory(_ => serviceKey == null ? serviceResolver().Resolve(serviceType, defaultIfUnresolved) : serviceResolver().Resolve(serviceKey, serviceType, defaultIfUnresolved), reuse);
        }

        #region Scoping

        /// <summary>
        /// Retrieves the current scope if available, or creates a new one.
        /// </summary>
        /// <param name="resolver"></param>
        /// <returns></returns>
        public static IServiceResolver GetOrCreateScope(this IScopelessServiceResolver resolver)
        {
            if (resolver is null) throw new ArgumentNullException(nameof(resolver));

            // An existing scope is reused; a new one is opened only when none is current. Closing
            // that new scope is the caller's job.
            return resolver.GetScope() ?? resolver.OpenScope();
        }

        /// <summary>
        /// Marked and not in use in 1.21. Return the initial resolver. The two resolvers got merged into a single one.
        /// </summary>
        /// <param name="appResolver"></param>
        /// <param name="applicationCode"></param>
        /// <returns></returns>
        [Obsolete("The two resolvers (un-scoped and scoped) got merged into a single one. Always use the old 'root' resolver for all service resolutons. Not in use in 1.21.")]
        public static IServiceResolver GetAppScopeResolver(this IServiceResolver appResolver, string applicationCode)
        {
            return appResolver;
        }
        #endregion

    }
}
