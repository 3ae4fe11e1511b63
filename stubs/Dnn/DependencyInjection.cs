// Stand-in for DNN's dependency injection contracts (DotNetNuke.DependencyInjection, DotNetNuke.Services.DependencyInjection).
using Microsoft.Extensions.DependencyInjection;

namespace DotNetNuke.DependencyInjection
{
    /// <summary>Found by the host at application start and handed the site's service collection.</summary>
    public interface IDnnStartup
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace DotNetNuke.Services.DependencyInjection
{
    /// <summary>The scope the host opened for the current request.</summary>
    public interface IScopeAccessor
    {
        IServiceScope GetScope();
    }
}
