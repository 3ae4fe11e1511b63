using SelteRo.DryIoc;

namespace SelteRo.Common2.IoC.DnnDi
{
    /// <summary>
    /// Used for the root container... where scopes are not valid operations.  Still allows sub-containteirs to be opened.
    /// Returns null when GetScope is called while the parent container has no current scope.
    /// </summary>
    internal class ScopelessInternalIoCWrapper : InternalIoCWrapper, IScopelessServiceResolver
    {
        private readonly IContainer parentContainer;

        public ScopelessInternalIoCWrapper(IContainer parentContainer, IContainer container, string containerName) : base(container, containerName)
        {
            this.parentContainer = parentContainer;
        }

        /// <summary>
        /// The lambda defers resolving the parent's IServiceResolver until the lazy resolver needs
        /// it, rather than at scope creation.
        /// </summary>
        public IServiceResolver OpenScope()
        {
            return new SynchedScopeResolver(new LazyServiceResolver(() => parentContainer.Resolve<IServiceResolver>()), container, Name + "_OpenScope");
        }

        /// <summary>
        /// Returns this wrapper itself, not a new scope, and only while the parent container has a
        /// current scope.
        /// </summary>
        public IServiceResolver GetScope()
        {
            if ( parentContainer.CurrentScope == null )
                return null;
            else
                return this;
        }
    }
}
