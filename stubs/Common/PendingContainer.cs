// PENDING (container issue): stand-ins for the maker's config-folder library (PlantAnApp.Lib.ConfigFolder.*) that the IoC code names;
// the stubs/Common area writes the full ones, reconciled at merge.
using System;
using System.Collections.Generic;
using System.Linq;
using PlantAnApp.Specs;

namespace PlantAnApp.Lib.ConfigFolder.Models
{
    /// <summary>The common config folder (DesktopModules\SelteRo\Common\Config\&lt;SpecFolder&gt;); src calls no member.</summary>
    public class CommonConfigLocator : ISpecsLocator
    {
    }
}

namespace PlantAnApp.Lib.ConfigFolder.Providers
{
    /// <summary>Definitions of a module's config files; the pending stand-in finds none.</summary>
    public class ModuleFilesSpecProvider<TDef, TLocator> : ISpecsProvider<TDef>
        where TDef : class, ISpec
        where TLocator : ISpecsLocator
    {
        public IDictionary<string, TDef> GetDefinitions() => new Dictionary<string, TDef>(StringComparer.OrdinalIgnoreCase);
    }
}

namespace PlantAnApp.Lib.ConfigFolder.Services
{
    /// <summary>The spec providers registered in the container for a kind of definition.</summary>
    public class RegisteredServicesSpecsProviderResolver : ISpecsProviderResolver
    {
        private readonly IServiceProvider provider;

        public RegisteredServicesSpecsProviderResolver(IServiceProvider provider)
        {
            this.provider = provider;
        }

        public IEnumerable<ISpecsProvider<TDef>> GetProviders<TDef>() where TDef : class, ISpec =>
            provider.GetService(typeof(IEnumerable<ISpecsProvider<TDef>>)) as IEnumerable<ISpecsProvider<TDef>> ?? Enumerable.Empty<ISpecsProvider<TDef>>();
    }
}
