/*
 * Base for feature locks that fill their own dependencies while being constructed, taking them
 * from either the HTTP-context provider or the root provider, and that log and rethrow any failure
 * to do so.
 */
using SelteRo.Common2.IoC;
using PlantAnApp.Licensing;
using SelteRo.Common2.Services.Logging;
using System;

namespace SelteRo.Common2.EntryPoint
{
    public abstract class InjectableFeatureLock : FeatureLock
    {
        public InjectableFeatureLock() : this(false) { }

        /// <summary>
        /// Without arguments, services are resolved and the HTTP-context provider is used.
        /// </summary>
        public InjectableFeatureLock(bool disableResolve) : this(disableResolve, true) { }

        public InjectableFeatureLock(bool disableResolve, bool requireScope)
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
            catch (Exception ex)
            {
                // The logger always comes from the root provider, whichever provider failed, and
                // the bare throw keeps the original stack trace.
                GlobalContainer.RootProvider.Resolve<ILogger>(false).Error("Failed to inject dependencies in " + GetType().FullName + ".", ex);

                throw;
            }
        }
    }
}
