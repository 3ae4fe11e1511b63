/*
 * Turns a condition definition into an evaluator: the type named by the definition's type string
 * is resolved through the service resolver, and folder-based evaluators then receive the app info
 * and definition. Any failure falls back to a NullEvaluator that carries the definition, so
 * callers always receive an evaluator.
 */
using System;
using SelteRo.Common;
using SelteRo.Common.Conditions;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Services.Config
{
    public class ConfigConditionsFactory : ConfigConditionsFactoryBase
    {
        private readonly IServiceResolver serviceResolver;
        private readonly AppInfo _appInfo;

        /// <summary>
        /// Builds a factory over the global root provider, so evaluators come from the
        /// application-wide container.
        /// </summary>
        internal static IConfigConditionsFactory CreateFactory(AppInfo appInfo)
        {
            return new ConfigConditionsFactory(GlobalContainer.RootProvider, appInfo);
        }

        public ConfigConditionsFactory(IServiceResolver serviceResolver, AppInfo appInfo)
        {
            this.serviceResolver = serviceResolver;
            this._appInfo = appInfo;
        }

        public override IConditionEvaluator GetEvaluator(ConditionDefinition definition)
        {
            // Both a null result and a caught exception from CreateEvaluator end up here, so
            // callers get a NullEvaluator instead of null.
            return CreateEvaluator<IConditionEvaluator>(definition) ?? new NullEvaluator { Definition = definition };
        }

        public override IPortalConditionEvaluator GetPortalEvaluator(ConditionDefinition definition)
        {
            return CreateEvaluator<IPortalConditionEvaluator>(definition) ?? new NullEvaluator { Definition = definition };
        }

        public T CreateEvaluator<T>(ConditionDefinition definition) where T : class
        {
            try
            {
                var evaluator = this.serviceResolver.Resolve<T>(Type.GetType(definition.TypeStr), false);
                // Only evaluators implementing IConfigFolderConditionEvaluator receive the app
                // info and definition; others are returned as resolved.
                if (evaluator is IConfigFolderConditionEvaluator folderEvaluator)
                {
                    folderEvaluator.AppInfo = _appInfo;
                    folderEvaluator.Definition = definition;
                }

                return evaluator;
            }
            catch
            {
                // Any exception thrown during resolution or setup becomes null, which the public
                // getters replace with their fallback.
                return null;
            }
        }

    }
}
