/*
 * Base for action info types whose constructor fills their services from the container: the
 * request-scoped provider by default, or the root provider when requireScope is false.
 */
using SelteRo.Common.Actions;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.EntryPoint
{
  public abstract class InjectableActionInfoBase<T> : ActionInfoBase<T> where T : IActionInfoBase
  {
    public InjectableActionInfoBase(bool requireScope)
    {
      if (requireScope)
        IoC.GlobalContainer.HttpContextProvider.ResolveAllServices(this);
      else
        IoC.GlobalContainer.RootProvider.ResolveAllServices(this);
    }

    public InjectableActionInfoBase() : this(true)
    {

    }
  }
}
