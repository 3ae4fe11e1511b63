/*
 * Registers two keyed factories under an application code: one builds config-condition factories
 * and one builds simple config factories. Each lambda resolves its dependencies only when the
 * factory is invoked. At that point it looks up the app by the same code to get its AppInfo, so
 * the app, cache, IO, globals and keyed logger registrations must exist by first use, not by the
 * time this runs. The simple config factory takes the condition factory registered just before it
 * under the same key.
 */
using SelteRo.Common.App;
using SelteRo.Common.Conditions;
using SelteRo.Common2.Services.Caching;
using SelteRo.Common2.Services.Config;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.IO;
using SelteRo.Common2.Services.Logging;
using SelteRo.DryIoc;

namespace SelteRo.Common2.IoC
{
    public static class IoCWrapperExtensions
    {
        /// <summary>
        /// Registers the required services for <see cref="IConfigService{TApp,TDef,TType}"/> and <see cref="ISimpleConfigService{TDef}"/>
        /// </summary>
        public static void RegisterConfigServices(this IServiceCollection container, string appCode, IfAlreadyRegistered ifAlreadyRegistered = IfAlreadyRegistered.Throw)
        {
            // The same duplicate policy applies to both registrations; with the default Throw,
            // calling this twice for one appCode fails on the first registration.
            container.RegisterFactory<IConfigConditionsFactory, string>(r => new ConfigConditionsFactory(r.Resolve<IServiceResolver>(), r.Resolve<IApp>(appCode).AppInfo), serviceKey: appCode, ifAlreadyRegistered: ifAlreadyRegistered);
            // The Common2 names are fully qualified so these exact factory types are bound; the
            // condition factory and the logger are resolved by the same appCode key.
            container.RegisterFactory<Common2.Services.Config.ISimpleConfigFactory, string>(r => new Common2.Services.Config.SimpleConfigFactory(r.Resolve<IApp>(appCode).AppInfo,
                                                                                                                               r.Resolve<ICacheService>(),
                                                                                                                               r.Resolve<IOService>(),
                                                                                                                               r.Resolve<IConfigConditionsFactory>(appCode),
                                                                                                                               r.Resolve<IGlobalsService>(),
                                                                                                                               r.Resolve<ILogger>(appCode)), serviceKey: appCode, ifAlreadyRegistered: ifAlreadyRegistered);
        }
    }
}
