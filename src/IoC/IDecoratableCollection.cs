using System;

namespace SelteRo.Common2.IoC
{
    /// <summary>
    /// A service collection that can wrap registered services in decorators.
    /// </summary>
    public interface IDecoratableCollection
    {
        void Decorate<TService, TDecorator>();
        void Decorate<TService>(Func<IServiceProvider, TService, object> factory) where TService : class;
    }
}
