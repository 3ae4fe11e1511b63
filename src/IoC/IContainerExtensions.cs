/*
 * Extension methods that configure DryIoc containers to inject members marked with
 * IoCServiceAttribute, register services and controllers, and keep app-specific resolvers under a
 * "root" IServiceResolver. The rule sets built by WithPropertiesAndFields and
 * WithConstructorParameters hand DryIoc the ResolveConstructorParameter and
 * ResolvePropertiesAndFields callbacks. Both callbacks turn the attribute's key, contract type and
 * Required flag into ServiceDetails through GetIoCServiceDetails. Two static dictionaries are
 * shared by every container. One records which types have had their static members injected. The
 * other caches the instance member list per implementation type, so reflection runs once per type
 * for the life of the process.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using SelteRo.DryIoc;
using SelteRo.DryIoc.Mvc;
using SelteRo.DryIoc.WebApi;
using SelteRo.FastExpressionCompiler.LightExpression;
using SelteRo.Common2.Reflection;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.IoC
{
    public static class IContainerExtensions
    {
        public static IContainer WithPropertiesAndFields(this IContainer container)
        {
            // Picks the last registered factory when several match, and routes both constructor
            // parameters and properties/fields through the attribute-aware callbacks below.
            return container.With(rules => rules
                .WithFactorySelector(Rules.SelectLastRegisteredFactory())
                .With(factoryMethod: null, 
                    parameters: ResolveConstructorParameter,
                    propertiesAndFields: ResolvePropertiesAndFields
            ));
        }

        /// <summary>
        /// Same rules as WithPropertiesAndFields, but without a property/field selector. Neither
        /// static nor instance members marked with the attribute are injected by this code on a
        /// container built this way.
        /// </summary>
        public static IContainer WithConstructorParameters(this IContainer container)
        {
            return container.With(rules => rules
                .WithFactorySelector(Rules.SelectLastRegisteredFactory())
                .With(factoryMethod: null, 
                    parameters: ResolveConstructorParameter,
                    propertiesAndFields: null
            ));
        }

        /// <summary>
        /// Used as a concurrent set, and the byte value is never read. A type is added before its
        /// static members are resolved, so if resolution throws, the type stays marked and is not
        /// tried again.
        /// </summary>
        private static ConcurrentDictionary<Type, byte> injected = new ConcurrentDictionary<Type, byte>();
        /// <summary>
        /// Keyed by implementation type. Filled by GetOrAdd from whichever request first reaches
        /// that type, then reused for every later resolution.
        /// </summary>
        private static ConcurrentDictionary<Type, IList<PropertyOrFieldServiceInfo>> serviceProperties = new ConcurrentDictionary<Type, IList<PropertyOrFieldServiceInfo>>();

        /// <summary>
        /// Sets static members marked with the attribute by resolving them from the given context.
        /// Base types are handled first, through InjectStaticServices, so each base type is
        /// processed at most once and before the derived type's members.
        /// </summary>
        private static void ResolveStaticServices(this IResolverContext scopedContainer, Type typeToInject)
        {
            if (typeToInject.BaseType != null && typeToInject.BaseType != typeof(object))
            {
                InjectStaticServices(scopedContainer, typeToInject.BaseType);
            }

            var props = typeToInject
                .GetMembers((TypeInfo type) => type.DeclaredProperties
                    .Where(IsStaticService));

            var fields = typeToInject
                .GetMembers((TypeInfo type) => type.DeclaredFields
                    .Where(IsStaticService));

            // Prefers the logger of the "root" IServiceResolver, then falls back to the context's
            // own ILogger. Both lookups return default when missing, so logging is skipped if
            // neither exists.
            var logger = scopedContainer.Resolve<IServiceResolver>("root", IfUnresolved.ReturnDefault)?.Resolve<ILogger>(false) ?? scopedContainer.Resolve<ILogger>(IfUnresolved.ReturnDefault);

            foreach (var prop in props)
            {
                var attr = prop.GetAttributes().FirstOrDefault(_attr => _attr as IoCServiceAttribute != null) as IoCServiceAttribute;
                // Throws if no IoCServiceAttribute instance is found among the member's
                // attributes.
                ThrowIfAttributeIsNull(attr, prop, typeToInject);

                logger?.Debug(() => $"[DI|Obsolete] Static property service resolution is obsolete and should be removed. Resolving {prop.PropertyType.FullName} for {prop.Name} property of {typeToInject.FullName}.");

                // Passing !Required makes the resolve return default instead of throwing for
                // members marked Required = false.
                prop.SetValue(null, scopedContainer.Resolve(prop.PropertyType, !attr.Required));
            }

            foreach (var field in fields)
            {
                var attr = field.GetAttributes().FirstOrDefault(_attr => _attr as IoCServiceAttribute != null) as IoCServiceAttribute;
                ThrowIfAttributeIsNull(attr, field, typeToInject);

                logger?.Debug(() => $"[DI|Obsolete] Static field service resolution is obsolete and should be removed. Resolving {field.FieldType.FullName} for {field.Name} field of {typeToInject.FullName}.");

                field.SetValue(null, scopedContainer.Resolve(field.FieldType, !attr.Required));
            }
        }

        /// <summary>
        /// Applies the same attribute rules as constructor injection, using an empty request. A
        /// null defaultIfUnresolved keeps the attribute-derived policy, true forces ReturnDefault,
        /// and false forces Throw.
        /// </summary>
        public static object Resolve(this IResolverContext container, ParameterInfo parameter, bool? defaultIfUnresolved = null)
        {
            var serviceInfo = ResolveConstructorParameter(DryIoc.Request.Empty)(parameter);

            return container.Resolve(serviceInfo.ServiceType, serviceInfo.Details.ServiceKey,
                defaultIfUnresolved == null ? serviceInfo.Details.IfUnresolved : (defaultIfUnresolved.Value == true ? IfUnresolved.ReturnDefault : IfUnresolved.Throw),
                serviceInfo.Details.RequiredServiceType, null);
        }

        /// <summary>
        /// Validates that implType implements serviceType before registering. DryIoc is told to use
        /// a constructor whose arguments it can resolve, and the enum is mapped to DryIoc's
        /// duplicate-registration policy.
        /// </summary>
        public static void Register(this IContainer container, Type serviceType, Type implType, Setup setup, IReuse reuse, object serviceKey, eIoCRegistrationBehavior registrationBehavior)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            if (implType == null)
            {
                throw new ArgumentNullException("implType");
            }

            if (!serviceType.IsInterfaceFor(implType))
            {
                throw new Exception($"Could not register implementation type '{implType.FullName}' to service type '{serviceType.FullName}' because it does not implement it.");
            }
            container.Register(serviceType, implType, reuse, FactoryMethod.ConstructorWithResolvableArguments, setup, registrationBehavior.ToIfAlreadyRegistered(), serviceKey);
        }

        public static IServiceResolver GetAppResolver(this IResolver container, Assembly applicationAssembly)
        {
            // The "root" resolver must exist, or Throw raises. The app resolver is then looked up
            // under the assembly-derived key written by RegisterAppContainer.
            return container.Resolve<IServiceResolver>("root", IfUnresolved.Throw).Resolve<IServiceResolver, string>(GetAppContainerRegistrationKey(applicationAssembly), true);
        }

        public static void RegisterAppContainer(this IContainer container, IServiceResolver appResolver, string friendlyRegistrationKey, Assembly applicationAssembly)
        {
            // The root resolver must also implement IServiceCollection. Otherwise the cast yields
            // null and the next call throws.
            var resolver = container.Resolve<IServiceResolver>("root", IfUnresolved.Throw) as IServiceCollection;

            // The same resolver is stored under two keys: the assembly key read by GetAppResolver
            // and a caller-chosen friendly key.
            resolver.RegisterInstance<IServiceResolver, string>(appResolver, GetAppContainerRegistrationKey(applicationAssembly));
            resolver.RegisterInstance<IServiceResolver, string>(appResolver, friendlyRegistrationKey);
        }

        /// <summary>
        /// Returns null, after a debug log, when this container has no factory for the request.
        /// Otherwise it returns a delegate factory that re-resolves the service from this container
        /// with the same reuse. The resolve uses ReturnDefault and is marked DoNotCache.
        /// </summary>
        public static DryIoc.Factory ResolveUnknown(this DryIoc.IContainer container, DryIoc.Request request, string containerName)
        {
            var factory = container.ResolveFactory(request);

            if (factory == null)
            {
                GlobalContainer.GlobalLogger.Debug(() => $"Service {request.ServiceType.FullName} could not be resolved from {containerName} container.");

                return null;
            }

            // Request values are copied into locals so the delegate captures only these values,
            // not the request object.
            var serviceKey = request.ServiceKey;
            var serviceType = request.ServiceType;
            var requiredServiceType = request.RequiredServiceType;
            var args = request.InputArgExprs;

            return new DelegateFactory(r => container.Resolve(serviceType, requiredServiceType, IfUnresolved.ReturnDefault, args, serviceKey),
                factory.Reuse).DoNotCache();
        }

        private static IEnumerable<Assembly> GetFilteredAssemblies(Func<Assembly, bool> assembliesFilter)
        {
            var asms = DryIocMvc.GetReferencedAssemblies();
            // A null filter means every referenced assembly is used.
            return assembliesFilter == null ? asms : asms.Where(assembliesFilter);
        }

        private static string GetAppContainerRegistrationKey(Assembly applicationAssembly)
        {
            // For example, an assembly named "Shop.Web" gives the key "AppContainers_Shop.Web".
            return $"AppContainers_{applicationAssembly.GetName().Name}";
        }

        public static void RegisterMvcControllers(this IContainer container, Func<Assembly, bool> assembliesFilter,
            IReuse controllerReuse = null)
        {
            var asms = GetFilteredAssemblies(assembliesFilter);
            // AppendNotKeyed is passed as the policy for controllers that are already registered.
            // The same policy is used for Web API controllers below.
            DryIocMvc.RegisterMvcControllers(container, asms, controllerReuse, IfAlreadyRegistered.AppendNotKeyed);
        }

        public static void RegisterWebApiControllers(this IContainer container, HttpConfiguration config, Func<Assembly, bool> assembliesFilter,
            Func<Type, bool> controllerTypesFilter = null)
        {
            var asms = GetFilteredAssemblies(assembliesFilter);
            DryIocWebApi.RegisterWebApiControllers(container, config, controllerTypesFilter, asms, IfAlreadyRegistered.AppendNotKeyed);
        }

        internal static IfAlreadyRegistered ToIfAlreadyRegistered(this eIoCRegistrationBehavior registrationBehavior)
        {
            switch (registrationBehavior)
            {
                case eIoCRegistrationBehavior.Throw:
                    return IfAlreadyRegistered.Throw;
                case eIoCRegistrationBehavior.Replace:
                    return IfAlreadyRegistered.Replace;
                case eIoCRegistrationBehavior.AppendNewImplementation:
                    return IfAlreadyRegistered.AppendNewImplementation;
                case eIoCRegistrationBehavior.AppendNotKeyed:
                    return IfAlreadyRegistered.AppendNotKeyed;
                case eIoCRegistrationBehavior.Keep:
                    return IfAlreadyRegistered.Keep;
                // Any value not listed falls back to Keep, the same as
                // eIoCRegistrationBehavior.Keep.
                default:
                    return IfAlreadyRegistered.Keep;
            }
        }


        internal static void LogExceptionDetails(this IContainer container, ContainerException ex)
        {
            // Only non-empty details are logged, and they go to the global logger rather than a
            // container-specific one.
            var details = ex.TryGetDetails(container);

            if (!String.IsNullOrEmpty(details))
            {
                GlobalContainer.GlobalLogger.Error(details);
            }
        }

        /// <summary>
        /// Starts from DryIoc's default parameter info. Once the parameter carries any attribute,
        /// even one that is not IoCServiceAttribute, the details are rebuilt. For example, a
        /// non-optional parameter with only an unrelated attribute gets a null key and Throw.
        /// </summary>
        private static Func<ParameterInfo, ParameterServiceInfo> ResolveConstructorParameter(DryIoc.Request request)
        {
            return parameter =>
            {
                var info = ParameterServiceInfo.Of(parameter);

                var attrs = parameter.GetAttributes().ToArray();
                if (attrs.Length > 0)
                {
                    var ioCDetails = GetIoCServiceDetails(parameter.ParameterType, attrs, request, parameter.IsOptional);
                    info = info.WithDetails(ioCDetails);
                }
                return info;
            };
        }

        private static IEnumerable<PropertyOrFieldServiceInfo> ResolvePropertiesAndFields(DryIoc.Request request)
        {
            // On each property-injection pass, static members of the type are injected first, at
            // most once per type, before the cached instance members are returned.
            InjectStaticServices(request.Container, request.ImplementationType);

            return serviceProperties.GetOrAdd(request.ImplementationType, (impl) => ReflectServiceProperties(request));
        }

        /// <summary>
        /// Starts from Throw with no key or contract. For example, [IoCService("k", Required =
        /// false)] yields key "k" with ReturnDefault, and an optional parameter without the
        /// attribute also ends up ReturnDefault.
        /// </summary>
        private static ServiceDetails GetIoCServiceDetails(Type type, Attribute[] attributes, Request request, bool isOptional)
        {
            object serviceKey = null;
            Type contractType = null;
            IfUnresolved ifUnresolved = IfUnresolved.Throw;

            if (attributes.FirstOrDefault(attr => attr is IoCServiceAttribute) is
                IoCServiceAttribute serviceAttribute)
            {
                serviceKey = serviceAttribute.ServiceKey;
                contractType = serviceAttribute.ContractType;

                if (!serviceAttribute.Required)
                {
                    ifUnresolved = IfUnresolved.ReturnDefault;
                }

            }

            // An optional parameter never throws when unresolved, whatever its attribute's
            // Required says.
            if (isOptional && ifUnresolved != IfUnresolved.ReturnDefault)
            {
                ifUnresolved = IfUnresolved.ReturnDefault;
            }

            return ServiceDetails.Of(contractType, serviceKey, ifUnresolved);
        }

        private static void InjectStaticServices(IResolverContext container, Type implType)
        {
            // TryAdd succeeds for only one caller per type, so concurrent resolutions inject
            // static members once.
            if (injected.TryAdd(implType, 0))
            {
                ResolveStaticServices(container, implType);
            }
        }

        /// <summary>
        /// Collects instance properties first, then instance fields, both marked with the
        /// attribute. IsOptional is always false here, so only the attribute's Required flag can
        /// make a member ReturnDefault.
        /// </summary>
        private static IList<PropertyOrFieldServiceInfo> ReflectServiceProperties(DryIoc.Request request)
        {
            return request.ImplementationType.GetMembers((TypeInfo type) => type.DeclaredProperties.Where(IsInstanceService)
                    .Select(prop => new
                    {
                        Type = prop.PropertyType,
                        Info = (MemberInfo) prop,
                        IsOptional = false,
                    }), true)
                .Concat(
                    request.ImplementationType.GetMembers((TypeInfo type) => type.DeclaredFields.Where(IsInstanceService)
                        .Select(field => new
                        {
                            Type = field.FieldType,
                            Info = (MemberInfo) field,
                            IsOptional = false,
                        }), true)).Select((prop) =>
                {
                    var attrs = prop.Info.GetAttributes().ToArray();
                    return PropertyOrFieldServiceInfo.Of(prop.Info).WithDetails(GetIoCServiceDetails(prop.Type, attrs, request, prop.IsOptional));
                }).ToList();
        }

        private static bool IsInstanceService(MemberInfo prop)
        {
            return IsService(prop) && !IsStatic(prop);
        }

        private static bool IsStaticService(MemberInfo prop)
        {
            return IsService(prop) && IsStatic(prop);
        }

        /// <summary>
        /// Members other than methods, properties and fields count as non-static.
        /// </summary>
        private static bool IsStatic(MemberInfo member)
        {
            if (member is MethodInfo m)
            {
                return m.IsStatic;
            }
            else if (member is PropertyInfo p)
            {
                // Properties have no IsStatic flag, so the accessor is looked up by name,
                // including non-public ones. The getter is tried first, then the setter.
                return (GetGetMethodOrNull(p, true) ?? GetSetMethodOrNull(p, true)).IsStatic;
            }
            else if (member is FieldInfo f)
            {
                return f.IsStatic;
            }

            return false;
        }

        private static bool IsService(MemberInfo prop)
        {
            return prop.IsDefined(typeof(IoCServiceAttribute));
        }

        private static MethodInfo GetGetMethodOrNull(PropertyInfo property, bool includeNonPublic = false)
        {
            var name = GetPropertyMethodName(property, "get");
            return property.DeclaringType.GetSingleMethodOrNull(name, includeNonPublic);
        }

        private static MethodInfo GetSetMethodOrNull(PropertyInfo property, bool includeNonPublic = false)
        {
            var name = GetPropertyMethodName(property, "set");
            return property.DeclaringType.GetSingleMethodOrNull(name, includeNonPublic);
        }

        /// <summary>
        /// Builds the accessor method name. For example, "Name" with "get" gives "get_Name", and an
        /// explicit interface property "IFoo.Bar" gives "IFoo.get_Bar".
        /// </summary>
        private static string GetPropertyMethodName(PropertyInfo property, string prefix)
        {
            if (!property.Name.Contains("."))
                return prefix + "_" + property.Name;

            var lastDot = property.Name.LastIndexOf('.');
            return property.Name.Substring(0, lastDot) + "." + prefix + "_" + property.Name.Substring(lastDot + 1);
        }

        /// <summary>
        /// The message mentions a static property even when the member is a field.
        /// </summary>
        private static void ThrowIfAttributeIsNull(IoCServiceAttribute attribute, MemberInfo prop, Type svc)
        {
            if (attribute == null)
            {
                throw new Exception($"Could not resolve static property {prop.Name} of service {svc.FullName}. No IoCServiceAttribute is present.");
            }
        }
        
    }
}
