/*
 * Provides a sequence of reflection Assembly objects behind a replaceable interface.
 */
using System.Collections.Generic;
using System.Reflection;

namespace SelteRo.Common2.Services.DotNet
{
    public interface IAppDomainService
    {
        IEnumerable<Assembly> GetAssemblies();
    }
}
