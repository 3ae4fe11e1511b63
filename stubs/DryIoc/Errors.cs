// Stand-in for the DryIoc container (namespace SelteRo.DryIoc): its exception, error codes and reflection helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelteRo.DryIoc
{
    public class ContainerException : InvalidOperationException
    {
        public ContainerException(int error, string message, Type serviceType) : base(message)
        {
            Error = error;
            ServiceType = serviceType;
        }

        internal int Error { get; }

        /// <summary>The service the failure is about, when there is one.</summary>
        internal Type ServiceType { get; }

        /// <summary>What the container holds for the failed service; empty when the failure names none.</summary>
        public string TryGetDetails(IContainer container)
        {
            if (ServiceType == null || !(container is Container c))
                return string.Empty;

            var entries = c.GetEntries(ServiceType);
            var registered = entries.Length == 0
                ? "none"
                : string.Join(", ", entries.Select(e => $"{e.Value.ImplementationType?.FullName ?? "delegate"} (key '{e.Key}', reuse {e.Value.Reuse?.ToString() ?? "Transient"})"));
            return $"{Message} Registrations of {ServiceType.FullName}: {registered}.";
        }
    }

    public static class Error
    {
        internal const int UnableToResolve = 1;
        internal const int UnableToRegisterDuplicate = 2;
        internal const int UnableToRegisterImplementation = 3;
        internal const int ExpectingSingleDefault = 4;
        internal const int NoCurrentScope = 5;
        internal const int ScopeIsDisposed = 6;
        internal const int ContainerIsDisposed = 7;
        internal const int NoConstructor = 8;
        internal const int InvalidNullArgument = 9;
        public const int RegisteredFactoryMethodResultTypesIsNotAssignableToImplementationType = 10;

        internal static string MessageOf(int error)
        {
            switch (error)
            {
                case RegisteredFactoryMethodResultTypesIsNotAssignableToImplementationType:
                    return "The resolved type {1} is not assignable to the expected type {0}.";
                case InvalidNullArgument:
                    return "Argument of type {0} is null.";
                // Error codes other than the two named cases get this generic text in this stub.
                // DryIoc has its own message for each error.
                default:
                    return "Container error " + error + " ({0}, {1}).";
            }
        }
    }

    public static class Throw
    {
        public static T For<T>(int error, object arg0 = null, object arg1 = null) =>
            throw new ContainerException(error, string.Format(Error.MessageOf(error), arg0, arg1), typeof(T));
    }

    public static class ReflectionTools
    {
        public static T ThrowIfNull<T>(this T arg) where T : class =>
            arg ?? throw new ContainerException(Error.InvalidNullArgument, string.Format(Error.MessageOf(Error.InvalidNullArgument), typeof(T)), typeof(T));

        /// <summary>The members getMembers picks from the type, and from its base types when includeBase.</summary>
        public static IEnumerable<T> GetMembers<T>(this Type type, Func<TypeInfo, IEnumerable<T>> getMembers, bool includeBase = false)
        {
            for (var t = type; t != null && t != typeof(object); t = includeBase ? t.BaseType : null)
                foreach (var member in getMembers(t.GetTypeInfo()))
                    yield return member;
        }

        public static IEnumerable<Attribute> GetAttributes(this MemberInfo member, Type attributeType = null, bool inherit = false) =>
            member.GetCustomAttributes(attributeType ?? typeof(Attribute), inherit).Cast<Attribute>();

        public static IEnumerable<Attribute> GetAttributes(this ParameterInfo parameter, Type attributeType = null, bool inherit = false) =>
            parameter.GetCustomAttributes(attributeType ?? typeof(Attribute), inherit).Cast<Attribute>();

        /// <summary>The method of that name declared on the type itself.</summary>
        public static MethodInfo GetSingleMethodOrNull(this Type type, string name, bool includeNonPublic = false) =>
            type.GetTypeInfo().DeclaredMethods.FirstOrDefault(m => m.Name == name && (includeNonPublic || m.IsPublic));
    }
}
