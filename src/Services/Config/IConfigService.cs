/*
 * Generic access to the config definitions of an app type, keyed by string id, and to the
 * implementation object each entry provides.
 */
using SelteRo.Common2.EntryPoint;
using SelteRo.Common2.Model.Contracts;

namespace SelteRo.Common2.Services.Config
{
    public interface IConfigService<TApp, TDef, TType> 
        where TApp : InjectableAppBase 
        where TDef : IConfigEntryDefinition<TType>, new()
        where TType: class
    {
        System.Collections.Generic.IDictionary<string, TDef> GetDefinitions();

        System.Collections.Generic.IDictionary<string, TDef> GetDefinitions(string idColumn);

        TType GetImplementation(string id);
    }
}
