// Stand-in for the DryIoc container (namespace SelteRo.DryIoc): rules, requests, factories, reuse and scopes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SelteRo.DryIoc
{
    public delegate Factory FactorySelectorRule(Request request, KeyValuePair<object, Factory>[] factories);
    public delegate ConstructorInfo FactoryMethodSelector(Request request);
    public delegate Func<ParameterInfo, ParameterServiceInfo> ParameterSelector(Request request);
    public delegate IEnumerable<PropertyOrFieldServiceInfo> PropertiesAndFieldsSelector(Request request);
    public delegate Factory UnknownServiceResolver(Request request);
    public delegate object FactoryDelegate(IResolverContext r);

    public sealed class Rules
    {
        internal static readonly Rules Default = new Rules();

        internal FactorySelectorRule FactorySelector { get; private set; }
        internal FactoryMethodSelector FactoryMethod { get; private set; }
        internal ParameterSelector Parameters { get; private set; }
        internal PropertiesAndFieldsSelector PropertiesAndFields { get; private set; }
        public UnknownServiceResolver[] UnknownServiceResolvers { get; private set; }

        /// <summary>Of several registrations for one service and key, the last one wins.</summary>
        public static FactorySelectorRule SelectLastRegisteredFactory() => (request, factories) => factories.Last().Value;

        public Rules WithFactorySelector(FactorySelectorRule rule) => Copy(r => r.FactorySelector = rule);

        /// <summary>Sets how constructors, their parameters and the injected members are chosen (null: the default).</summary>
        public Rules With(FactoryMethodSelector factoryMethod = null, ParameterSelector parameters = null, PropertiesAndFieldsSelector propertiesAndFields = null) =>
            Copy(r =>
            {
                r.FactoryMethod = factoryMethod;
                r.Parameters = parameters;
                r.PropertiesAndFields = propertiesAndFields;
            });

        public Rules WithUnknownServiceResolvers(params UnknownServiceResolver[] resolvers) =>
            Copy(r => r.UnknownServiceResolvers = (UnknownServiceResolvers ?? new UnknownServiceResolver[0]).Concat(resolvers).ToArray());

        public Rules WithoutUnknownServiceResolver(UnknownServiceResolver resolver) =>
            Copy(r =>
            {
                var rest = UnknownServiceResolvers.ToList();
                rest.Remove(resolver);
                r.UnknownServiceResolvers = rest.Count == 0 ? null : rest.ToArray();
            });

        private Rules Copy(Action<Rules> change)
        {
            var copy = (Rules)MemberwiseClone();
            change(copy);
            return copy;
        }
    }

    /// <summary>What is being resolved: service type, key and, once chosen, the implementation.</summary>
    public sealed class Request
    {
        public static readonly Request Empty = new Request(null, null, null, null, null);

        internal Request(IContainer container, Type serviceType, object serviceKey, Type requiredServiceType, Type implementationType)
        {
            Container = container;
            ServiceType = serviceType;
            ServiceKey = serviceKey;
            RequiredServiceType = requiredServiceType;
            ImplementationType = implementationType;
        }

        public bool IsEmpty => ServiceType == null;
        public IContainer Container { get; }
        public IScope CurrentScope => Container?.CurrentScope;
        public Type ServiceType { get; }
        public object ServiceKey { get; }
        public Type RequiredServiceType { get; }
        public Type ImplementationType { get; }

        /// <summary>Arguments passed with the resolution: the stand-in takes none.</summary>
        public FastExpressionCompiler.LightExpression.Expression[] InputArgExprs => null;

        internal Type LookupType => RequiredServiceType ?? ServiceType;

        internal Request WithImplementation(Type implementationType) =>
            new Request(Container, ServiceType, ServiceKey, RequiredServiceType, implementationType);
    }

    public sealed class ServiceDetails
    {
        private ServiceDetails(Type requiredServiceType, object serviceKey, IfUnresolved ifUnresolved)
        {
            RequiredServiceType = requiredServiceType;
            ServiceKey = serviceKey;
            IfUnresolved = ifUnresolved;
        }

        public Type RequiredServiceType { get; }
        public object ServiceKey { get; }
        public IfUnresolved IfUnresolved { get; }

        public static ServiceDetails Of(Type requiredServiceType = null, object serviceKey = null, IfUnresolved ifUnresolved = IfUnresolved.Throw) =>
            new ServiceDetails(requiredServiceType, serviceKey, ifUnresolved);
    }

    public sealed class ParameterServiceInfo
    {
        private ParameterServiceInfo(ParameterInfo parameter, ServiceDetails details)
        {
            Parameter = parameter;
            Details = details;
        }

        internal ParameterInfo Parameter { get; }
        public Type ServiceType => Parameter.ParameterType;
        public ServiceDetails Details { get; }

        /// <summary>Required unless the parameter is optional.</summary>
        public static ParameterServiceInfo Of(ParameterInfo parameter) =>
            new ParameterServiceInfo(parameter, ServiceDetails.Of(null, null, parameter.IsOptional ? IfUnresolved.ReturnDefault : IfUnresolved.Throw));

        public ParameterServiceInfo WithDetails(ServiceDetails details) => new ParameterServiceInfo(Parameter, details);
    }

    public sealed class PropertyOrFieldServiceInfo
    {
        private PropertyOrFieldServiceInfo(MemberInfo member, ServiceDetails details)
        {
            Member = member;
            Details = details;
        }

        internal MemberInfo Member { get; }
        internal Type ServiceType => Member is PropertyInfo p ? p.PropertyType : ((FieldInfo)Member).FieldType;
        public ServiceDetails Details { get; }

        /// <summary>Left unset when unresolved.</summary>
        public static PropertyOrFieldServiceInfo Of(MemberInfo member) =>
            new PropertyOrFieldServiceInfo(member, ServiceDetails.Of(null, null, IfUnresolved.ReturnDefault));

        public PropertyOrFieldServiceInfo WithDetails(ServiceDetails details) => new PropertyOrFieldServiceInfo(Member, details);
    }

    public static class FactoryMethod
    {
        /// <summary>The public constructor with the most parameters that can all be resolved.</summary>
        public static readonly FactoryMethodSelector ConstructorWithResolvableArguments = request =>
        {
            var container = (Container)request.Container;
            var parameterSelector = container.Rules.Parameters?.Invoke(request);
            var ctors = request.ImplementationType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).ToArray();
            // If no constructor has all of its arguments resolvable, DryIoc throws. This stub
            // instead falls back to the public constructor with the most parameters, or null if
            // there is none.
            return ctors.FirstOrDefault(ctor => ctor.GetParameters().All(p =>
            {
                var info = parameterSelector?.Invoke(p) ?? ParameterServiceInfo.Of(p);
                return info.Details.IfUnresolved == IfUnresolved.ReturnDefault || container.CanResolve(info.ServiceType, info.Details);
            })) ?? ctors.FirstOrDefault();
        };
    }

    public class Made
    {
        internal Made(FactoryMethodSelector factoryMethod)
        {
            FactoryMethod = factoryMethod;
        }

        internal FactoryMethodSelector FactoryMethod { get; }

        public static implicit operator Made(FactoryMethodSelector factoryMethod) => new Made(factoryMethod);

        /// <summary>
        /// DryIoc reads the expression to find the constructor or method and resolves its Arg.Of
        /// arguments. Here the expression is only compiled into a delegate.
        /// </summary>
        public static TypedMade<TService> Of<TService>(Expression<Func<TService>> serviceReturningExpr) =>
            new TypedMade<TService>(serviceReturningExpr.Compile());

        public sealed class TypedMade<TService> : Made
        {
            internal TypedMade(Func<TService> create) : base(null)
            {
                Create = create;
            }

            internal Func<TService> Create { get; }
        }
    }

    public abstract class Factory
    {
        private static int lastId;

        protected Factory(IReuse reuse, Setup setup)
        {
            FactoryID = Interlocked.Increment(ref lastId);
            Reuse = reuse;
            Setup = setup;
        }

        /// <summary>Reused instances are kept in their scope under this id.</summary>
        internal int FactoryID { get; }
        public IReuse Reuse { get; }
        public Setup Setup { get; }
        public virtual Type ImplementationType => null;

        /// <summary>The stand-in keeps no resolution cache: a factory is looked up again on every resolution.</summary>
        public Factory DoNotCache() => this;

        internal abstract object Create(Container container, Request request);
    }

    public sealed class DelegateFactory : Factory
    {
        private readonly FactoryDelegate factoryDelegate;

        public DelegateFactory(FactoryDelegate factoryDelegate, IReuse reuse = null, Setup setup = null) : base(reuse, setup)
        {
            this.factoryDelegate = factoryDelegate;
        }

        internal override object Create(Container container, Request request) => factoryDelegate(container);
    }

    internal sealed class ReflectionFactory : Factory
    {
        private readonly Type implementationType;
        private readonly FactoryMethodSelector factoryMethod;

        public ReflectionFactory(Type implementationType, FactoryMethodSelector factoryMethod, IReuse reuse, Setup setup) : base(reuse, setup)
        {
            this.implementationType = implementationType;
            this.factoryMethod = factoryMethod;
        }

        public override Type ImplementationType => implementationType;

        /// <summary>Calls the chosen constructor with resolved arguments, then fills the members the rules select.</summary>
        internal override object Create(Container container, Request request)
        {
            // If neither the registration nor the rules give a selector, DryIoc takes the only
            // public constructor and throws when there are several. This stub instead chooses by
            // resolvable arguments.
            var select = factoryMethod ?? container.Rules.FactoryMethod ?? FactoryMethod.ConstructorWithResolvableArguments;
            var ctor = select(request) ?? throw new ContainerException(Error.NoConstructor,
                $"Unable to construct {implementationType}: it has no public constructor.", request.LookupType);

            var parameterSelector = container.Rules.Parameters?.Invoke(request);
            var args = ctor.GetParameters().Select(p =>
            {
                var info = parameterSelector?.Invoke(p) ?? ParameterServiceInfo.Of(p);
                return container.ResolveDependency(info.ServiceType, info.Details, p.HasDefaultValue ? p.DefaultValue : null);
            }).ToArray();

            object instance = null;
            try
            {
                instance = ctor.Invoke(args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }

            container.InjectMembers(instance, request);
            return instance;
        }
    }

    public sealed class Setup
    {
        private Setup(bool trackDisposableTransient)
        {
            TrackDisposableTransient = trackDisposableTransient;
        }

        /// <summary>A transient disposable is disposed with the current scope (or the container).</summary>
        internal bool TrackDisposableTransient { get; }

        /// <summary>
        /// Only trackDisposableTransient changes what the stand-in does: it never refuses a disposable
        /// transient, so the other flags have nothing to relax.
        /// </summary>
        public static Setup With(object metadata = null, Func<Request, bool> condition = null, bool openResolutionScope = false,
            bool asResolutionCall = false, bool asResolutionRoot = false, bool preventDisposal = false, bool weaklyReferenced = false,
            bool allowDisposableTransient = false, bool trackDisposableTransient = false, bool useParentReuse = false,
            int disposalOrder = 0, bool preferInSingleServiceResolve = false) =>
            new Setup(trackDisposableTransient);
    }

    public interface IReuse
    {
    }

    public static class Reuse
    {
        public static readonly IReuse Transient = new ReuseKind(ReuseKind.Lifetime.Transient);
        public static readonly IReuse Singleton = new ReuseKind(ReuseKind.Lifetime.Singleton);

        /// <summary>One instance per current scope of the scope context (the web request's).</summary>
        public static readonly IReuse InWebRequest = new ReuseKind(ReuseKind.Lifetime.InWebRequest);
    }

    internal sealed class ReuseKind : IReuse
    {
        internal enum Lifetime { Transient, Singleton, InWebRequest }

        internal ReuseKind(Lifetime kind)
        {
            Kind = kind;
        }

        internal Lifetime Kind { get; }

        public override string ToString() => Kind.ToString();
    }

    public interface IScope : IDisposable
    {
        /// <summary>Disposes the item (once) when the scope is disposed.</summary>
        void TrackDisposable(object item);
    }

    public interface IScopeContext
    {
        IScope GetCurrentOrDefault();
    }

    /// <summary>Holds reused and used instances and disposes the tracked ones, last first.</summary>
    internal sealed class Scope : IScope
    {
        private readonly Dictionary<int, object> items = new Dictionary<int, object>();
        private readonly Dictionary<Type, object> used = new Dictionary<Type, object>();
        private readonly List<IDisposable> disposables = new List<IDisposable>();
        private bool disposed;

        public Scope(IScope parent)
        {
            Parent = parent;
        }

        internal IScope Parent { get; }

        internal object GetOrAdd(int id, Func<object> create)
        {
            lock (items)
            {
                if (items.TryGetValue(id, out var item))
                    return item;
                if (disposed)
                    throw new ContainerException(Error.ScopeIsDisposed, "The scope is disposed.", null);
                item = create();
                items[id] = item;
                TrackDisposable(item);
                return item;
            }
        }

        internal void SetUsed(Type serviceType, object instance)
        {
            lock (items)
                used[serviceType] = instance;
        }

        internal bool TryGetUsed(Type serviceType, out object instance)
        {
            lock (items)
                return used.TryGetValue(serviceType, out instance);
        }

        public void TrackDisposable(object item)
        {
            if (!(item is IDisposable disposable))
                return;
            lock (items)
            {
                if (!disposables.Any(d => ReferenceEquals(d, disposable)))
                    disposables.Add(disposable);
            }
        }

        public void Dispose()
        {
            IDisposable[] toDispose;
            lock (items)
            {
                if (disposed)
                    return;
                disposed = true;
                toDispose = disposables.AsEnumerable().Reverse().ToArray();
                disposables.Clear();
            }

            foreach (var disposable in toDispose)
                disposable.Dispose();
        }
    }
}

namespace SelteRo.FastExpressionCompiler.LightExpression
{
    /// <summary>An argument expression of a resolution request.</summary>
    public abstract class Expression
    {
    }
}
