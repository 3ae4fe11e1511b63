using System;

namespace SelteRo.Common2.Services.Threading
{
    /// <summary>
    /// Creates outgoing HTTP clients: with a timeout, from options, or by a registered options name.
    /// </summary>
    public interface IHttpServiceFactory
    {
        IHttpService Create(TimeSpan requestTimeout);
        IHttpService Create(string namedInstance);
        IHttpService Create(HttpServiceOptions options);
    }
}
