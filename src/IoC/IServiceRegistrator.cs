namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Named by an IoCServices definition; created through its public parameterless constructor and
    /// handed the container to register its own services.
    /// </summary>
    public interface IServiceRegistrator
    {
        void RegisterServices(IServiceCollection container);
    }
}
