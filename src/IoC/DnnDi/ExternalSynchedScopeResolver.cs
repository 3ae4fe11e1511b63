/*
 * Wraps an external scoped resolver so that it lives and dies with the internal container's
 * current scope. Like its base, it registers itself for disposal with that scope. When disposed
 * explicitly, it also disposes the external resolver it wraps.
 */
using System;
using SelteRo.DryIoc;

namespace SelteRo.Common2.IoC.DnnDi
{
    /// <summary>
    /// An instance of IContainer scope used to wrap the internal or external container scopes for this library.
    /// </summary>
    internal class ExternalSynchedScopeResolver : SynchedScopeResolver
	{
        public ExternalSynchedScopeResolver(IServiceResolver externalScopedResolver, IContainer internalContainer, string containerName) 
            : base(externalScopedResolver, internalContainer, containerName)
        {
        }

        /// <summary>
        /// Runs from the base constructor, before any derived constructor body, and throws if the
        /// internal container has no current scope.
        /// </summary>
        protected override IResolverContext OpenScope()
        {
            GlobalContainer.GlobalLogger.Info(() => "Tracking the current object for disposal in the IContainer scope for " + nameof(ExternalSynchedScopeResolver) + ' ' + "with name " + containerName + ".");
            (internalContainer.CurrentScope ?? throw new Exception("No current scope was available in the internal container when opening external container scope.")).TrackDisposable(this);
            return internalContainer;
        }

        protected override void Dispose(bool disposing)
        {
            GlobalContainer.GlobalLogger.Info(() => "Disposing of the " + nameof(ExternalSynchedScopeResolver) + " instance " + "with name " + containerName + ". (expect to see an additional log " +
                "from the " + nameof(SynchedScopeResolver) + ")" );
            // _disposed is still false on the first explicit call, because the base method sets it
            // afterwards, so a repeat Dispose never disposes the wrapped resolver twice.
            if (!_disposed && disposing)
            {
                parentScopedResolver.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
