using System;
using System.Reflection;

namespace SelteRo.Common2.Reflection
{
    public interface IReflectionService
    {
        bool IsAssemblyPresent(string assemblyName);

        /// <summary>
        /// Creates an instance of the named type through its parameterless constructor.
        /// </summary>
        T CreateInstance<T>(string strDataType) where T : class;

        Assembly GetAssembly(Type type);
    }
}
