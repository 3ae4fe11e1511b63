using System;
using Microsoft.Extensions.DependencyInjection;

namespace SelteRo.Common2.IoC.DnnDi.Adapters
{
    /// <summary>
    /// Resolves from a host scope. With disposeScope, disposing the adapter disposes the scope.
    /// </summary>
    public class ScopedServiceResolverAdapter : ServiceProviderResolverBase
    {
        private readonly IServiceScope scope;
        private readonly bool disposeScope;

        public ScopedServiceResolverAdapter(IServiceScope scope, bool disposeScope)
        {
            this.scope = scope;
            this.disposeScope = disposeScope;
        }

        protected override IServiceProvider Provider => scope.ServiceProvider;

        public override void Dispose()
        {
            if (disposeScope)
                scope.Dispose();
        }
    }
}
