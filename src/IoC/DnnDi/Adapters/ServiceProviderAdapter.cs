using System;

namespace SelteRo.Common2.IoC.DnnDi.Adapters
{
    /// <summary>
    /// IServiceProvider over an IServiceResolver: null for a service it cannot resolve.
    /// </summary>
    public class ServiceProviderAdapter : IServiceProvider
    {
        private readonly IServiceResolver serviceResolver;

        public ServiceProviderAdapter(IServiceResolver serviceResolver)
        {
            this.serviceResolver = serviceResolver;
        }

        public object GetService(Type serviceType)
        {
            return serviceResolver.Resolve(serviceType, true);
        }
    }
}
