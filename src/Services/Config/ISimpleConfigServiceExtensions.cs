/*
 * Narrows the definitions a config service has loaded to those whose portal-bound conditions hold
 * for one portal. Conditions that need no portal are already applied when JsonConfigService reads
 * the files. Only RequiresPortal conditions are checked here, through the evaluator that
 * ConfigServiceBase supplies.
 */
using SelteRo.Common.Conditions;
using SelteRo.Common2.Model.Contracts;
using System.Collections.Generic;
using System.Linq;

namespace SelteRo.Common2.Services.Config
{
    public static class ISimpleConfigServiceExtensions
    {
        public static IDictionary<string, TDef> GetDefinitions<TDef>(this ISimpleConfigService<TDef> svc, int portalId, string[] searchForExtensions = null) where TDef : IConfigDefinition
        {
            // Each call filters into a new dictionary built with the default key comparer; the
            // service's own dictionary is left unchanged.
            return svc.GetDefinitions(searchForExtensions)
                .Where(kvp => { 
                    if (kvp.Value is IConditionedDefinition definition)
                    {
                        if (!EvaluatePortalConditions(svc, portalId, definition.Conditions))
                        {
                            return false;
                        }
                    }

                    return true;
                })
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        private static bool EvaluatePortalConditions<TDef>(this ISimpleConfigService<TDef> svc, int portalId, IList<ConditionDefinition> conditions) where TDef : IConfigDefinition
        {
            if(conditions == null)
            {
                return true;
            }

            if(!(svc is ConfigServiceBase<TDef> svcBase))
            {
                return true; // Don't know how to evaluate this when doesn't derive from ConfigServiceBase
            }

            // A list with no RequiresPortal condition passes, and checking stops at the first
            // condition that fails.
            return conditions
                .Where(c => c.RequiresPortal)
                .All(condition =>
                {
                    var evaluator = svcBase.GetPortalEvaluator(condition);

                    return evaluator.Evaluate(portalId);
                });
        }
    }
}
