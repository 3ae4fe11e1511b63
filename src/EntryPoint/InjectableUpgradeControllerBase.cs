/*
 * Base for DNN upgrade controllers, marked obsolete as an error so any use fails to compile. Its
 * constructor passes DnnUpgradeController a logger resolved under the system-updates logger key
 * and a globals service, both taken from the root container. It then resolves the remaining
 * services of the instance.
 */
using System;
using System.Collections.Generic;
using SelteRo.Common;
using SelteRo.Common.App;
using SelteRo.Common.Extensions;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Asp;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.PlantAnApp;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;

namespace SelteRo.Common2.EntryPoint
{
    /// <summary>
    /// Base class to allow DI in install tasks
    /// </summary>
    [Obsolete("This is using the Service Locator anti-pattern. Also it alows instantiation with a null logger. See AppBuilder,SCHED,OIDC for a better example. Maked in 1.20, still in use.", true)]
    public abstract class InjectableUpgradeControllerBase : DnnUpgradeController
    {
        /// <summary>
        /// The base constructor arguments are resolved before this body runs, so the logger and
        /// globals service come straight from the container, not from property injection.
        /// </summary>
        public InjectableUpgradeControllerBase() : base(GlobalContainer.RootProvider.Resolve<SelteRo.Common2.Services.Logging.ILogger, string>(Constants.Global.SystemUpdatesLogger, false), GlobalContainer.RootProvider.Resolve<IGlobalsService>(false))
        {
            GlobalContainer.RootProvider.ResolveAllServices(this);
        }
    }
}
