// Stand-in for the maker's config conditions (SelteRo.Common.Conditions): conditions on definitions read from config folders.
using System.Collections.Generic;

namespace SelteRo.Common.Conditions
{
    /// <summary>A condition as written in a definition: the evaluator type and its settings.</summary>
    public class ConditionDefinition
    {
        public string TypeStr { get; set; }

        /// <summary>True when the condition can only be evaluated for a given portal.</summary>
        public bool RequiresPortal { get; set; }

        public SettingsDictionary Settings { get; set; } = new SettingsDictionary();
    }

    public interface IConditionedDefinition
    {
        IList<ConditionDefinition> Conditions { get; }
    }

    public interface IConditionEvaluator
    {
        bool Evaluate();
    }

    public interface IPortalConditionEvaluator
    {
        bool Evaluate(int portalId);
    }

    /// <summary>An evaluator that is told the app and the definition it evaluates.</summary>
    public interface IConfigFolderConditionEvaluator
    {
        AppInfo AppInfo { get; set; }
        ConditionDefinition Definition { get; set; }
    }

    public interface IConfigConditionsFactory
    {
        IConditionEvaluator GetEvaluator(ConditionDefinition definition);
        IPortalConditionEvaluator GetPortalEvaluator(ConditionDefinition definition);
    }

    public abstract class ConfigConditionsFactoryBase : IConfigConditionsFactory
    {
        public abstract IConditionEvaluator GetEvaluator(ConditionDefinition definition);
        public abstract IPortalConditionEvaluator GetPortalEvaluator(ConditionDefinition definition);
    }

    /// <summary>Stands for a condition whose evaluator cannot be had: it never holds.</summary>
    public class NullEvaluator : IConditionEvaluator, IPortalConditionEvaluator
    {
        public ConditionDefinition Definition { get; set; }

        public bool Evaluate() => false;

        public bool Evaluate(int portalId) => false;
    }
}
