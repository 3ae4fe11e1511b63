/*
 * A factory hands out one simple config service per definition type. Each service returns
 * definitions keyed by id, optionally limited to given extensions, and exposes its cache key and a
 * way to clear that cache.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using SelteRo.Common2.Model.Contracts;

namespace SelteRo.Common2.Services.Config
{
    public interface ISimpleConfigFactory
    {
        ISimpleConfigService<TDef> Create<TDef>() where TDef : IConfigDefinition;
        ISimpleConfigService<TDef> Create<TDef>(string[] searchForExtensions) where TDef : IConfigDefinition;
    }

    public interface ISimpleConfigService<TDef> where TDef: IConfigDefinition
    {
        IDictionary<string, TDef> GetDefinitions(string[] searchForExtensions = null);
        string GetCacheKey();
        void ClearCache();
    }
}
