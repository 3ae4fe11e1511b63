/*
 * Base for config services that expose definitions keyed by string. Subclasses supply the
 * definitions, the cache clearing and the cache key, while portal condition evaluators come from
 * the injected conditions factory.
 */
using System.Collections.Generic;
using SelteRo.Common;
using SelteRo.Common.Conditions;
using SelteRo.Common2.Model.Contracts;

namespace SelteRo.Common2.Services.Config
{
    public abstract class ConfigServiceBase<TDef> : ISimpleConfigService<TDef> where TDef : IConfigDefinition
    {
        protected readonly IConfigConditionsFactory conditionsFactory;

        public ConfigServiceBase(IConfigConditionsFactory conditionsFactory)
        {
            this.conditionsFactory = conditionsFactory;
        }

        /// <summary>
        /// searchForExtensions defaults to null; how it narrows the result is left to subclasses.
        /// </summary>
        public abstract IDictionary<string, TDef> GetDefinitions(string[] searchForExtensions = null);

        public abstract void ClearCache();

        public abstract string GetCacheKey();

        protected internal IPortalConditionEvaluator GetPortalEvaluator(ConditionDefinition definition)
        {
            return conditionsFactory.GetPortalEvaluator(definition);
        }
    }
}
