using SelteRo.Common.App;
using SelteRo.Common.Conditions;
using SelteRo.Common2.IoC;

namespace SelteRo.Common2.Services.Config
{
    /// <summary>
    /// The conditions factory of the app TApp.
    /// </summary>
    public interface IConfigConditionsFactory<TApp> : IConfigConditionsFactory
    {
    }

    /// <summary>
    /// Evaluators for the app TApp, whose AppInfo is read from its static Instance.
    /// </summary>
    public class ConfigConditionsFactory<TApp> : ConfigConditionsFactory, IConfigConditionsFactory<TApp>
    {
        public ConfigConditionsFactory(IServiceResolver serviceResolver)
            : base(serviceResolver, (typeof(TApp).GetProperty("Instance")?.GetValue(null, null) as IApp)?.AppInfo)
        {
        }
    }
}
