using SelteRo.Common2.IoC.DnnDi.Adapters;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Web;

namespace SelteRo.Common2.IoC.DnnDi
{
    public static class DnnDiHttpContextExtensions
    {
        /// <summary>
        /// Keyed by the IServiceScope type, so at most one Dnn scope is kept per request.
        /// </summary>
        public static void SetDnnScope(object scope)
        {
            HttpContext.Current.Items[typeof(IServiceScope)] = scope;
        }

        /// <summary>
        /// Returns the scope adapter cached in the current HttpContext, creating and caching it if missing.
        /// </summary>
        internal static IServiceResolver GetOrCreateDnnScopeAdapter(this IServiceScope scope,
            Func<IServiceScope, ScopedServiceResolverAdapter> createAdapter)
        {
            // Needs a live HttpContext; outside a request this is null.
            var context = HttpContext.Current;

            // If already created for this request, then return this item
            if (context.Items.Contains("SelteRo_DnnScopeAdapter_Cache"))
                return context.Items["SelteRo_DnnScopeAdapter_Cache"] as IServiceResolver;

            // The factory runs only once per request; later calls return the cached adapter even
            // if a different scope is passed in.
            var adapter = createAdapter(scope);

            context.Items["SelteRo_DnnScopeAdapter_Cache"] = adapter;

            return adapter;
        }

        /// <summary>
        /// Removes only the cached adapter, so the next call in the same request creates a new one.
        /// </summary>
        internal static void ClearDnnScopeAdapter()
        {
            var context = HttpContext.Current;
            context.Items.Remove("SelteRo_DnnScopeAdapter_Cache");
        }
    }
}
