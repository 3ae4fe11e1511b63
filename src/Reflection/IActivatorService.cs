/*
 * Obtains an object of a given type either as a service or as a new instance, optionally with
 * constructor arguments.
 */
using System;

namespace SelteRo.Common2.Reflection
{
    public interface IActivatorService
    {
        object GetServiceOrCreateInstance(Type instanceType);
        object GetServiceOrCreateInstance(Type instanceType, params object[] parameters);
    }
}
