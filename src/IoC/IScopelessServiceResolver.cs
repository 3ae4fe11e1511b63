namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// A resolver that is not itself a scope but can give one.
    /// </summary>
    public interface IScopelessServiceResolver : IServiceResolver
    {
        /// <summary>
        /// The current scope, or null when none is open.
        /// </summary>
        IServiceResolver GetScope();

        /// <summary>
        /// A new scope; disposing it closes it.
        /// </summary>
        IServiceResolver OpenScope();
    }
}
