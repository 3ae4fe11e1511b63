/*
 * Activation page whose constructor, after the base runs, fills its services from the
 * request-scoped container provider.
 */
using SelteRo.Common;
using SelteRo.Common.Licensing.v3;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.EntryPoint
{
  public class InjectableActivatePage : ActivatePageBase
  {
    protected InjectableActivatePage(AppInfo appInfo) : base(appInfo)
    {
      IoC.GlobalContainer.HttpContextProvider.ResolveAllServices(this);
    }
  }
}
