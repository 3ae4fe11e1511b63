using System;
using System.Web;
using DotNetNuke.Common;
using Microsoft.Extensions.DependencyInjection;

namespace SelteRo.Common2.IoC.DnnDi.Adapters
{
    /// <summary>
    /// The host's root provider (Globals.DependencyProvider, read on each use: it is published only
    /// after the startups ran) and the scope the host opened for the current request.
    /// </summary>
    public class ServiceResolverAdapter : ServiceProviderResolverBase, IScopelessServiceResolver
    {
        protected override IServiceProvider Provider =>
            Globals.DependencyProvider ?? throw new InvalidOperationException("The host's service provider is not available yet.");

        /// <summary>
        /// The request's host scope (one adapter per request), or null outside a request or before
        /// the host opened it.
        /// </summary>
        public IServiceResolver GetScope()
        {
            if (!(HttpContext.Current?.Items[typeof(IServiceScope)] is IServiceScope scope))
                return null;

            return scope.GetOrCreateDnnScopeAdapter(_scope => new ScopedServiceResolverAdapter(_scope, false));
        }

        /// <summary>
        /// A new host scope, disposed with the returned resolver. In a context the host opened no
        /// scope for (a fake or background context), it becomes that context's scope, as the host's would.
        /// </summary>
        public IServiceResolver OpenScope()
        {
            var scope = Provider.GetRequiredService<IServiceScopeFactory>().CreateScope();
            var items = HttpContext.Current?.Items;
            if (items != null && !items.Contains(typeof(IServiceScope)))
                items[typeof(IServiceScope)] = scope;
            return new ScopedServiceResolverAdapter(scope, true);
        }

        /// <summary>
        /// The root provider belongs to the host.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
