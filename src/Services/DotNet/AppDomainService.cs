/*
 * Exposes the assemblies loaded into the current application domain behind an interface.
 */
using System.Collections.Generic;
using System.Reflection;

namespace SelteRo.Common2.Services.DotNet
{
    public class AppDomainService : IAppDomainService
    {
        public IEnumerable<Assembly> GetAssemblies() => System.AppDomain.CurrentDomain.GetAssemblies();
    }
}
