/*
 * Creates objects from type-name strings and caches one compiled constructor delegate per string,
 * so each type is resolved and compiled once. CreateInstance gets the delegate from
 * GetCachedTypeFactory, which checks the cache under a read lock and, on a miss, resolves and
 * compiles under a write lock. It also reports whether an assembly with a given simple name is
 * loaded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using SelteRo.Common2.Services.DotNet;
using System.Reflection;
using System.Threading;
using PlantAnApp.Lib.Helpers.Threading;

namespace SelteRo.Common2.Reflection
{
    public class ReflectionService: IReflectionService
    {
        private readonly IAppDomainService _appDomainService;

        ReaderWriterLockSlim _lockTypeCache = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        Dictionary<string, Func<object>> _typeCache = new Dictionary<string, Func<object>>();

        public ReflectionService(IAppDomainService appDomainService)
        {
            _appDomainService = appDomainService;
        }

        public bool IsAssemblyPresent(string assemblyName)
        {
            // Simple names are compared with case-sensitive ordinal equality.
            return _appDomainService.GetAssemblies().Any(x => x.GetName().Name.Equals(assemblyName));
        }

        public T CreateInstance<T>(string strDataType) where T : class
        {
            // Null or empty names give null without touching the cache.
            if (string.IsNullOrEmpty(strDataType))
            {
                return default(T);
            }

            var typeFactory = GetCachedTypeFactory<T>(strDataType);
            try
            {
                // Only the delegate call is wrapped, so constructor failures arrive inside the
                // generic exception while lookup failures from GetCachedTypeFactory propagate
                // unwrapped.
                return typeFactory.Invoke() as T;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not create object of type " + strDataType, ex);
            }
        }

        Func<object> GetCachedTypeFactory<T>(string strDataType) where T : class
        {
            using (new ReadLock(_lockTypeCache))
            {
                if (_typeCache.TryGetValue(strDataType, out var func))
                {
                    return func;
                }
            }
            using (new WriteLock(_lockTypeCache))
            {
                // Checked again because another thread may have added the entry between releasing
                // the read lock and taking the write lock.
                if (_typeCache.TryGetValue(strDataType, out var func))
                {
                    return func;
                }

                // Type not found: try to process it
                var type = Type.GetType(strDataType);

                if (type == null)
                { 
                    // Retries with the assembly part replaced by T's assembly, e.g. "Some.Type,
                    // OtherAsm" becomes "Some.Type," followed by T's full assembly name.
                    type = Type.GetType(GetTypeStrRelativeToAssembly(strDataType, typeof(T).Assembly));
                }

                if (type == null)
                {
                    throw new Exception("Could not create an object of type " + strDataType + " (null)");
                }
                // Expression.New needs a public parameterless constructor, and the lambda needs
                // the type to be assignable to T. The cache is keyed by the string alone, and a
                // failure caches nothing, so later calls retry.
                return _typeCache[strDataType] = Expression.Lambda<Func<T>>(Expression.New(type)).Compile();
            }
        }
        
        
    
        /// <summary>
        /// Given a string like #: Some.Type.Name, AnotherAssembly, will return Some.Type.Name, ##, where ## = to the assembly the given paramater was defined in
        /// </summary>
        private string GetTypeStrRelativeToAssembly(string strDataType, Assembly assembly) {
            return strDataType.Substring(0, strDataType.IndexOf(",")+1) + assembly.ToString();
        }

        /// <summary>
        /// Given a type, gets the assembly containing the type
        /// </summary>
        public Assembly GetAssembly(Type type) {
            return Assembly.GetAssembly(type);
        }
    }
}
