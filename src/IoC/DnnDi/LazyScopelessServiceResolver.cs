using System;

namespace SelteRo.Common2.IoC.DnnDi
{
    /// <summary>
    /// This resolver also implements IScopelessServiceResolver, so it can be scoped.
    /// When scoped and the GetScope method is called, it will open a scope for the inner scopeless resolver. (OpenScope method is not available in IScopelessServiceResolver).
    /// </summary>
    internal class LazyScopelessServiceResolver : LazyServiceResolver, IScopelessServiceResolver
    {
        /// <summary>
        /// Kept alongside the lazy wrapper because GetScope, OpenScope and Dispose work on it
        /// directly.
        /// </summary>
        private readonly IScopelessServiceResolver innerResolver;
        private readonly Action<IScopelessServiceResolver> onDispose;
        private IServiceResolver openedScope;

        public LazyScopelessServiceResolver(IScopelessServiceResolver innerResolver, Action<IScopelessServiceResolver> onDispose) : 
            base(() => innerResolver)
        {
            this.innerResolver = innerResolver;
            this.onDispose = onDispose;
        }
        /// <summary>
        /// Falls back to opening a new scope when the inner resolver has none.
        /// </summary>
        public IServiceResolver GetScope()
        {
            return innerResolver.GetScope() ?? OpenScope();
        }

        public IServiceResolver OpenScope()
        {
            // Only the latest opened scope is kept; an earlier one left here is not disposed by
            // Dispose.
            return this.openedScope = innerResolver.OpenScope();
        }

        /// <summary>
        /// Replaces the base Dispose, so the inner resolver itself is not disposed here; the
        /// onDispose callback receives it instead.
        /// </summary>
        public override void Dispose()
        {
            this.openedScope?.Dispose();
            this.openedScope = null;
            this.onDispose(this.innerResolver);
        }
    }
}
