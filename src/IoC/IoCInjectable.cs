/*
 * Base class whose constructors inject dependencies into the new instance by passing it to
 * ResolveAllServices on a global provider. By default the HTTP-context provider is used, but
 * callers may choose the root provider or skip injection entirely. Any failure is logged and
 * rethrown.
 */
using System;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.IoC
{
    public class IoCInjectable
    {
        /// <summary>
        /// Chains to resolution with a required scope, so it behaves like new IoCInjectable(false,
        /// true).
        /// </summary>
        public IoCInjectable() : this(false)
        {
        }

        public IoCInjectable(bool disableResolve) : this(disableResolve, true)
        {
        }

        public IoCInjectable(bool disableResolve, bool requireScope)
        {
            try
            {
                if (!disableResolve)
                {
                    if (requireScope)
                    {
                        GlobalContainer.HttpContextProvider.ResolveAllServices(this);
                    }
                    else
                    {
                        GlobalContainer.RootProvider.ResolveAllServices(this);
                    }
                }
            }
            catch (Exception e)
            {
                // The logger always comes from the root provider, whichever provider was used
                // above.
                var logger = GlobalContainer.RootProvider.Resolve<ILogger>(false);
                logger.Error(
                    "Failed to inject dependencies in " + GetType().FullName + ".", e);

                // Rethrowing with a bare throw keeps the original stack trace, and the object is
                // never constructed.
                throw;
            }
        }
    }
}
