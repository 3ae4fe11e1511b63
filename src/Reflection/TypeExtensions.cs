/*
 * Tests whether a type implements an interface, including open generic forms, by walking base
 * types and implemented interfaces recursively.
 */
using System;
using System.Linq;

namespace SelteRo.Common2.Reflection
{
    public static class TypeExtensions
    {
        public static bool IsInterfaceFor(this Type interfaceType, Type implementationType)
        {
            if (implementationType == null)
            {
                return false;
            }

            if (interfaceType.IsAssignableFrom(implementationType))
            {
                return true;
            }

            // Matching by full name can succeed where the assignability check fails, for example
            // an open generic interface against a type that implements a closed form of it.
            if (implementationType.GetInterface(interfaceType.FullName) != null)
            {
                return true;
            }

            // Ends the base-type walk at object without recursing further.
            if (implementationType.Equals(typeof(object)))
            {
                return false;
            }

            // A closed generic is replaced by its definition, so IFoo<> matches Bar<int> whenever
            // Bar<> qualifies.
            if (implementationType.IsGenericType
                && !implementationType.IsGenericTypeDefinition)
            {
                return interfaceType.IsInterfaceFor(implementationType.GetGenericTypeDefinition());
            }

            // Otherwise the check recurses into the base type, which ends via the null check at
            // the top, and into every implemented interface.
            return interfaceType.IsInterfaceFor(implementationType.BaseType) || implementationType.GetInterfaces().Any(interf => interfaceType.IsInterfaceFor(interf));
        }
    }
}
