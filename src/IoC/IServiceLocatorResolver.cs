namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// Fills the [IoCService] members of an object that was not created by the container.
    /// </summary>
    public interface IServiceLocatorResolver
    {
        void ResolveAllServices(object obj);
    }
}
