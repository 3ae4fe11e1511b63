/*
 * An action context that fills its own dependencies from the HTTP-context provider while it is
 * being constructed, so injected members are set before any caller gets the instance.
 */
using SelteRo.Common.Actions;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.EntryPoint
{
    public class InjectableActionContext: ActionContext
    {
        public InjectableActionContext()
        {
            GlobalContainer.HttpContextProvider.ResolveAllServices(this);
        }
    }
}
