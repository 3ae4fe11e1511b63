// Stand-in for the DryIoc container (namespace SelteRo.DryIoc): registrations, resolution, scopes, only what src calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelteRo.DryIoc
{
    public enum IfUnresolved { Throw, ReturnDefault }

    public enum IfAlreadyRegistered { AppendNotKeyed, Throw, Keep, Replace, AppendNewImplementation }

    public enum ResolveManyBehavior { AsLazyEnumerable, AsFixedArray }

    public enum RegistrySharing { CloneButKeepCache, CloneAndDropCache }

    public interface IResolver
    {
        TService Resolve<TService>(IfUnresolved ifUnresolved = IfUnresolved.Throw);
        TService Resolve<TService>(object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw, Type requiredServiceType = null);
        object Resolve(Type serviceType, bool ifUnresolvedReturnDefault);
        object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw, Type requiredServiceType = null, object[] args = null);
        object Resolve(Type serviceType, Type requiredServiceType, IfUnresolved ifUnresolved, object[] args, object serviceKey);

        /// <summary>All registrations of the service (keyed ones too), in registration order.</summary>
        IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType = null, ResolveManyBehavior behavior = ResolveManyBehavior.AsLazyEnumerable);
    }

    public interface IResolverContext : IResolver
    {
        /// <summary>The scope of the scope context (or null when none is open).</summary>
        IScope CurrentScope { get; }
        IScope SingletonScope { get; }
        IScopeContext ScopeContext { get; }

        /// <summary>Puts the instance into the current scope, else the singletons, ahead of any registration.</summary>
        void Use<TService>(TService instance);

        /// <summary>Registers the instance, replacing what is registered for the type and key.</summary>
        void UseInstance(Type serviceType, object instance, bool preventDisposal = false, bool weaklyReferenced = false, object serviceKey = null);
        void UseInstance<TService>(TService instance);

        TService InjectPropertiesAndFields<TService>(TService instance);
    }

    public interface IRegistrator
    {
        void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);
        void Register<TService>(Made.TypedMade<TService> made, IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);
        void RegisterDelegate<TService>(Func<IResolverContext, TService> factoryDelegate, IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);
        void RegisterDelegate(Type serviceType, Func<IResolverContext, object> factoryDelegate, IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null);
    }

    public interface IContainer : IResolverContext, IRegistrator, IDisposable
    {
        Rules Rules { get; }

        /// <summary>A container over a copy of the registrations with the changed rules; same singletons and scope context.</summary>
        IContainer With(Func<Rules, Rules> configure);

        /// <summary>A container over a copy of the registrations that keeps the given singleton scope (shared singletons).</summary>
        IContainer With(Rules rules, IScopeContext scopeContext, RegistrySharing registrySharing, IScope singletonScope);

        IContainer WithRegistrationsCopy(bool preserveCache = false);

        /// <summary>The factory for the request's service and key, from the registrations or the unknown-service resolvers; null if none.</summary>
        Factory ResolveFactory(Request request);
    }

    public sealed class Container : IContainer
    {
        private readonly Dictionary<Type, List<KeyValuePair<object, Factory>>> registry;
        private bool disposed;

        public Container() : this(Rules.Default, null)
        {
        }

        public Container(Rules rules, IScopeContext scopeContext)
            : this(rules, scopeContext, new Dictionary<Type, List<KeyValuePair<object, Factory>>>(), new Scope(null))
        {
        }

        private Container(Rules rules, IScopeContext scopeContext, Dictionary<Type, List<KeyValuePair<object, Factory>>> registry, IScope singletonScope)
        {
            Rules = rules ?? Rules.Default;
            ScopeContext = scopeContext;
            this.registry = registry;
            SingletonScope = singletonScope;
        }

        public Rules Rules { get; }
        public IScopeContext ScopeContext { get; }
        public IScope SingletonScope { get; }
        public IScope CurrentScope => ScopeContext?.GetCurrentOrDefault();

        public IContainer With(Func<Rules, Rules> configure) =>
            With(configure(Rules), ScopeContext, RegistrySharing.CloneAndDropCache, SingletonScope);

        /// <summary>The stand-in keeps no resolution cache, so both sharing modes copy the registrations only.</summary>
        public IContainer With(Rules rules, IScopeContext scopeContext, RegistrySharing registrySharing, IScope singletonScope)
        {
            lock (registry)
            {
                var copy = registry.ToDictionary(p => p.Key, p => p.Value.ToList());
                return new Container(rules, scopeContext, copy, singletonScope ?? new Scope(null));
            }
        }

        public IContainer WithRegistrationsCopy(bool preserveCache = false) =>
            With(Rules, ScopeContext, preserveCache ? RegistrySharing.CloneButKeepCache : RegistrySharing.CloneAndDropCache, SingletonScope);

        #region Registration

        public void Register(Type serviceType, Type implementationType, IReuse reuse = null, Made made = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            // Open generic types fail this assignability check, so an open generic registration
            // throws here. DryIoc accepts open generics and closes them for each resolved type.
            if (implementationType.IsAbstract || !serviceType.IsAssignableFrom(implementationType))
                throw new ContainerException(Error.UnableToRegisterImplementation, $"Unable to register {implementationType} as {serviceType}.", serviceType);
            Add(serviceType, serviceKey, new ReflectionFactory(implementationType, made?.FactoryMethod, reuse, setup), ifAlreadyRegistered);
        }

        public void Register<TService>(Made.TypedMade<TService> made, IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            var create = made.Create;
            Add(typeof(TService), serviceKey, new DelegateFactory(_ => create(), reuse, setup), ifAlreadyRegistered);
        }

        public void RegisterDelegate<TService>(Func<IResolverContext, TService> factoryDelegate, IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            Add(typeof(TService), serviceKey, new DelegateFactory(r => factoryDelegate(r), reuse, setup), ifAlreadyRegistered);
        }

        public void RegisterDelegate(Type serviceType, Func<IResolverContext, object> factoryDelegate, IReuse reuse = null, Setup setup = null, IfAlreadyRegistered? ifAlreadyRegistered = null, object serviceKey = null)
        {
            Add(serviceType, serviceKey, new DelegateFactory(r => factoryDelegate(r), reuse, setup), ifAlreadyRegistered);
        }

        public void UseInstance(Type serviceType, object instance, bool preventDisposal = false, bool weaklyReferenced = false, object serviceKey = null)
        {
            // weaklyReferenced is ignored here: the delegate registered below always keeps a
            // strong reference to the instance. DryIoc holds such an instance only weakly.
            if (!preventDisposal)
                SingletonScope.TrackDisposable(instance);
            Add(serviceType, serviceKey, new DelegateFactory(_ => instance), IfAlreadyRegistered.Replace);
        }

        public void UseInstance<TService>(TService instance) => UseInstance(typeof(TService), instance);

        public void Use<TService>(TService instance) => ((Scope)(CurrentScope ?? SingletonScope)).SetUsed(typeof(TService), instance);

        /// <summary>
        /// Unkeyed registrations count as one group, keyed ones per key. Keep leaves the group, Replace
        /// empties it first, AppendNewImplementation skips an implementation type already in it,
        /// AppendNotKeyed adds to the unkeyed group, Throw refuses any existing one.
        /// </summary>
        private void Add(Type serviceType, object serviceKey, Factory factory, IfAlreadyRegistered? ifAlreadyRegistered)
        {
            lock (registry)
            {
                if (!registry.TryGetValue(serviceType, out var entries))
                    registry[serviceType] = entries = new List<KeyValuePair<object, Factory>>();

                var same = entries.Where(e => Equals(e.Key, serviceKey)).ToList();
                if (same.Count > 0)
                {
                    switch (ifAlreadyRegistered ?? IfAlreadyRegistered.AppendNotKeyed)
                    {
                        case IfAlreadyRegistered.Keep:
                            return;
                        case IfAlreadyRegistered.Replace:
                            entries.RemoveAll(e => Equals(e.Key, serviceKey));
                            break;
                        case IfAlreadyRegistered.AppendNewImplementation:
                            if (factory.ImplementationType != null && same.Any(e => e.Value.ImplementationType == factory.ImplementationType))
                                return;
                            break;
                        case IfAlreadyRegistered.AppendNotKeyed:
                            if (serviceKey == null)
                                break;
                            goto default;
                        default:
                            throw new ContainerException(Error.UnableToRegisterDuplicate,
                                $"Unable to register {serviceType} with key '{serviceKey}': it is already registered.", serviceType);
                    }
                }

                entries.Add(new KeyValuePair<object, Factory>(serviceKey, factory));
            }
        }

        internal KeyValuePair<object, Factory>[] GetEntries(Type serviceType)
        {
            lock (registry)
                return registry.TryGetValue(serviceType, out var entries) ? entries.ToArray() : new KeyValuePair<object, Factory>[0];
        }

        #endregion

        #region Resolution

        public TService Resolve<TService>(IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            Cast<TService>(ResolveCore(typeof(TService), null, ifUnresolved, null));

        public TService Resolve<TService>(object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw, Type requiredServiceType = null) =>
            Cast<TService>(ResolveCore(typeof(TService), serviceKey, ifUnresolved, requiredServiceType));

        public object Resolve(Type serviceType, bool ifUnresolvedReturnDefault) =>
            ResolveCore(serviceType, null, ifUnresolvedReturnDefault ? IfUnresolved.ReturnDefault : IfUnresolved.Throw, null);

        public object Resolve(Type serviceType, Type requiredServiceType, IfUnresolved ifUnresolved, object[] args, object serviceKey) =>
            Resolve(serviceType, serviceKey, ifUnresolved, requiredServiceType, args);

        /// <summary>Extra arguments are not supported: no caller passes any.</summary>
        public object Resolve(Type serviceType, object serviceKey, IfUnresolved ifUnresolved = IfUnresolved.Throw, Type requiredServiceType = null, object[] args = null)
        {
            if (args != null && args.Length > 0)
                throw new NotSupportedException("Resolving with extra arguments is not supported.");
            return ResolveCore(serviceType, serviceKey, ifUnresolved, requiredServiceType);
        }

        private object ResolveCore(Type serviceType, object serviceKey, IfUnresolved ifUnresolved, Type requiredServiceType)
        {
            ThrowIfDisposed();

            var request = new Request(this, serviceType, serviceKey, requiredServiceType, null);
            if (serviceKey == null && TryGetUsed(request.LookupType, out var used))
                return used;

            var factory = ResolveFactory(request);
            if (factory == null)
            {
                if (ifUnresolved == IfUnresolved.ReturnDefault)
                    return null;
                throw new ContainerException(Error.UnableToResolve,
                    $"Unable to resolve {request.LookupType}" + (serviceKey == null ? "" : $" with key '{serviceKey}'") + ": nothing is registered for it.", request.LookupType);
            }

            return GetOrCreate(factory, request);
        }

        public IEnumerable<TService> ResolveMany<TService>(Type requiredServiceType = null, ResolveManyBehavior behavior = ResolveManyBehavior.AsLazyEnumerable)
        {
            var items = ResolveEach<TService>(requiredServiceType);
            return behavior == ResolveManyBehavior.AsFixedArray ? items.ToArray() : items;
        }

        /// <summary>Reads the registrations when enumerated, and resolves each again on every enumeration.</summary>
        private IEnumerable<TService> ResolveEach<TService>(Type requiredServiceType)
        {
            foreach (var e in GetEntries(requiredServiceType ?? typeof(TService)))
                yield return (TService)GetOrCreate(e.Value, new Request(this, typeof(TService), e.Key, requiredServiceType, null));
        }

        public Factory ResolveFactory(Request request)
        {
            var entries = GetEntries(request.LookupType).Where(e => Equals(e.Key, request.ServiceKey)).ToArray();
            if (entries.Length == 1)
                return entries[0].Value;
            if (entries.Length > 1)
            {
                if (Rules.FactorySelector == null)
                    throw new ContainerException(Error.ExpectingSingleDefault,
                        $"Expecting a single registration of {request.LookupType} but found {entries.Length}.", request.LookupType);
                return Rules.FactorySelector(request, entries);
            }

            foreach (var unknownServiceResolver in Rules.UnknownServiceResolvers ?? new UnknownServiceResolver[0])
            {
                var factory = unknownServiceResolver(request);
                if (factory != null)
                    return factory;
            }

            return null;
        }

        /// <summary>True when a registration, a used instance or an unknown-service resolver can give the service.</summary>
        internal bool CanResolve(Type serviceType, ServiceDetails details)
        {
            var request = new Request(this, serviceType, details.ServiceKey, details.RequiredServiceType, null);
            return (details.ServiceKey == null && TryGetUsed(request.LookupType, out _)) || ResolveFactory(request) != null;
        }

        internal object ResolveDependency(Type serviceType, ServiceDetails details, object defaultValue)
        {
            return ResolveCore(serviceType, details.ServiceKey, details.IfUnresolved, details.RequiredServiceType) ?? defaultValue;
        }

        private bool TryGetUsed(Type serviceType, out object instance)
        {
            for (var scope = CurrentScope as Scope; scope != null; scope = scope.Parent as Scope)
                if (scope.TryGetUsed(serviceType, out instance))
                    return true;
            return ((Scope)SingletonScope).TryGetUsed(serviceType, out instance);
        }

        private object GetOrCreate(Factory factory, Request request)
        {
            request = request.WithImplementation(factory.ImplementationType);
            var reuse = factory.Reuse as ReuseKind ?? (ReuseKind)Reuse.Transient;
            switch (reuse.Kind)
            {
                case ReuseKind.Lifetime.Singleton:
                    return ((Scope)SingletonScope).GetOrAdd(factory.FactoryID, () => factory.Create(this, request));
                case ReuseKind.Lifetime.InWebRequest:
                    var scope = CurrentScope as Scope ?? throw new ContainerException(Error.NoCurrentScope,
                        $"Unable to resolve {request.LookupType} in the web request: no current scope is available.", request.LookupType);
                    return scope.GetOrAdd(factory.FactoryID, () => factory.Create(this, request));
                default:
                    var instance = factory.Create(this, request);
                    if (factory.Setup?.TrackDisposableTransient == true && instance is IDisposable)
                        (CurrentScope ?? SingletonScope).TrackDisposable(instance);
                    return instance;
            }
        }

        /// <summary>Fills the members that the rules select for the instance's type.</summary>
        public TService InjectPropertiesAndFields<TService>(TService instance)
        {
            InjectMembers(instance, new Request(this, instance.GetType(), null, null, instance.GetType()));
            return instance;
        }

        internal void InjectMembers(object instance, Request request)
        {
            var members = Rules.PropertiesAndFields?.Invoke(request);
            if (members == null)
                return;

            foreach (var member in members)
            {
                var value = ResolveCore(member.ServiceType, member.Details.ServiceKey, member.Details.IfUnresolved, member.Details.RequiredServiceType);
                if (value == null)
                    continue;
                if (member.Member is PropertyInfo property)
                    property.SetValue(instance, value);
                else
                    ((FieldInfo)member.Member).SetValue(instance, value);
            }
        }

        private static TService Cast<TService>(object value) => value == null ? default(TService) : (TService)value;

        #endregion

        private void ThrowIfDisposed()
        {
            if (disposed)
                throw new ContainerException(Error.ContainerIsDisposed, "The container is disposed.", null);
        }

        /// <summary>Disposes the singletons (shared with forks made by With) once.</summary>
        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            SingletonScope.Dispose();
        }
    }
}
