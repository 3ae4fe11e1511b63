using SelteRo.DryIoc;
using System;
using System.Linq;

namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Class that can be used for injecting services in other services (without this, the service would be resolved only once and not for each request). Mostly used in async code
    /// </summary>
    public struct IoCInject<TService>
    {
        /// <summary>
        /// Stored inverted so that default(IoCInject) resolves within the request scope.
        /// </summary>
        private readonly bool withoutScope;

        public IoCInject(bool requireScope)
        {
            withoutScope = !requireScope;
        }

        /// <summary>
        /// Get the service from IoC container
        /// </summary>
        public static TService GetInstance => GlobalContainer.HttpContextProvider.Resolve<TService>(false);

        /// <summary>
        /// Instance of the service resolved within the current scope (or from the root scope).
        /// </summary>
        public TService Instance => withoutScope ? GlobalContainer.RootProvider.Resolve<TService>(false) : GlobalContainer.HttpContextProvider.Resolve<TService>(false);

        /// <summary>
        /// Instance of the service resolved within the current scope (or from the root scope).
        /// </summary>
        public TService InstanceOrDefault
        {
            get
            {
                // Falls back to the root provider when no HTTP context provider exists, returning
                // default instead of throwing.
                if (!withoutScope && GlobalContainer.IsHttpContextProviderPresent)
                {
                    return GlobalContainer.HttpContextProvider.Resolve<TService>(true);
                }
                else
                {
                    return GlobalContainer.RootProvider.Resolve<TService>(true);
                }
            }
        }

        /// <summary>
        /// Instance of the service resolved within the current scope (or from the root scope).
        /// </summary>
        public TService Get(string serviceKey, bool withDefault = false)
        {
            // A key is required; use Instance or InstanceOrDefault for unkeyed services.
            if (string.IsNullOrEmpty(serviceKey))
            {
                throw new ArgumentException($"'{nameof(serviceKey)}' cannot be null or empty.", nameof(serviceKey));
            }

            if (!withoutScope && GlobalContainer.IsHttpContextProviderPresent)
            {
                return GlobalContainer.HttpContextProvider.Resolve<TService, string>(serviceKey, withDefault);
            }

            return GlobalContainer.RootProvider.Resolve<TService, string>(serviceKey, withDefault);

        }
    }
}
