/*
 * Typed wrappers over IActivatorService that cast its object result to T. One overload first turns
 * a type-name string into a Type. It then checks that the type exists and is assignable to T
 * before asking the service for an instance.
 */
using System;

namespace SelteRo.Common2.Reflection
{
    public static class ActivatorExtensions
    {
        public static T GetServiceOrCreateInstance<T> (this IActivatorService activatorService)  where T : class
        {
            return (T)activatorService.GetServiceOrCreateInstance(typeof (T));
        }

        public static T GetServiceOrCreateInstance<T>(this IActivatorService activatorService, params object[] parameters) where T : class
        {
            return (T)activatorService.GetServiceOrCreateInstance(typeof(T), parameters);
        }

        public static T GetServiceOrCreateInstance<T>(this IActivatorService activatorService, string instanceTypeStr, params object[] parameters) where T : class
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Type.GetType returns null, rather than throwing, when the name cannot be resolved,
            // and the next check turns that null into an exception naming the string.
            var instanceType = Type.GetType(instanceTypeStr);
            if (instanceType == null)
            {
                throw new Exception("The requested type string '" + instanceTypeStr + "' cannot be found in the current app domain." );
            }
            // Rejects types that neither derive from nor implement T. For example, requesting T =
            // IFoo with a string naming a class that does not implement IFoo throws
            // TypeAccessException.
            if (!typeof(T).IsAssignableFrom(instanceType))
            {
                throw new TypeAccessException("The required instance type '" + instanceType.FullName +
                                              "' does not inherit from type '" + typeof(T).FullName + "'.");
            }

            return (T)activatorService.GetServiceOrCreateInstance(instanceType, parameters);
        }

    }
}
