/*
 * Gives DNN scheduler clients dependency injection by resolving the instance's services from the
 * root container when constructed, not from the HTTP-context provider the page and control bases
 * use.
 */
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
using DotNetNuke.Services.Scheduling;

namespace SelteRo.Common2.EntryPoint
{
    /// <summary>
    /// Base class to allow DI on DNN Scheduler Clients
    /// </summary>
    public abstract class InjectableSchedulerClient : SchedulerClient
    {
        public InjectableSchedulerClient()
        {
            // Fills the services before the derived constructor body runs, and so before the
            // scheduler can call DoWork.
            GlobalContainer.RootProvider.ResolveAllServices(this);
        }
    }
}
