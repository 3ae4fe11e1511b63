namespace SelteRo.Common2.Reflection
{
    /// <summary>
    /// The activator of the current request scope: its services come from that scope.
    /// </summary>
    public interface IScopedActivatorService : IActivatorService
    {
    }
}
