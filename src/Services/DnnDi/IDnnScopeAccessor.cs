/*
 * Exposes the current IServiceResolver scope so callers can resolve services from it.
 */
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Services.DnnDi
{
    public interface IDnnScopeAccessor
    {
        IServiceResolver GetScope();
    }
}
