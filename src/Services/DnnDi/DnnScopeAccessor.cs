/*
 * Turns DNN's current dependency-injection scope into an IServiceResolver, or returns null when
 * there is no scope. The resolver comes from GetOrCreateDnnScopeAdapter, with a factory that
 * builds a ScopedServiceResolverAdapter.
 */
using SelteRo.Common2.IoC.DnnDi;
using SelteRo.Common2.IoC.DnnDi.Adapters;
using DotNetNuke.Services.DependencyInjection;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Services.DnnDi
{
	public class DnnScopeAccessor : IDnnScopeAccessor
	{
		private readonly DotNetNuke.Services.DependencyInjection.IScopeAccessor scopeAccessor;

		public DnnScopeAccessor(DotNetNuke.Services.DependencyInjection.IScopeAccessor scopeAccessor)
		{
			this.scopeAccessor = scopeAccessor;
		}

		public IServiceResolver GetScope()
		{
			var scope = scopeAccessor.GetScope();
			if(scope == null)
			{
				return null;
			}

			return scope.GetOrCreateDnnScopeAdapter((_scope) => new ScopedServiceResolverAdapter(_scope, false));
		}
	}
}
