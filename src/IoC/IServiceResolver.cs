/*
 * Declares how services are resolved: by type or by key, from a reflected parameter, or as a
 * collection of every matching service. The resolver is disposable, so whoever owns it ends its
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelteRo.Common2.IoC
{
    public interface IServiceResolver: IDisposable
    {
        TService Resolve<TService>(bool defaultIfUnresolved = false);
        TService Resolve<TService, TKey>(TKey serviceKey, bool defaultIfUnresolved = false);

        object Resolve(Type serviceType, bool defaultIfUnresolved = false);
        object Resolve<TKey>(TKey serviceKey, Type serviceType, bool defaultIfUnresolved = false);
        /// <summary>
        /// Unlike the other overloads, the flag here is nullable, so a caller can leave the choice
        /// unset.
        /// </summary>
        object Resolve(ParameterInfo parameter, bool? defaultIfUnresolved = null);

        IEnumerable<TService> ResolveMany<TService>(bool lazyEnumerable = true) where TService: class;
        IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType) where TService: class;
    }
}
