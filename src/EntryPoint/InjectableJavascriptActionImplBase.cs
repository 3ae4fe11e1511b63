/*
 * Gives JavaScript action implementations dependency injection: the constructor resolves the
 * instance's services from the root container rather than the HTTP-context provider.
 */
using System.Collections.Generic;
using SelteRo.Common;
using SelteRo.Common.Actions;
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
    /// Common for Javascript Actions imeplementation, injectable using DI
    /// </summary>
    public abstract class InjectableJavascriptActionImplBase : JavascriptActionImplBase
    {
        public InjectableJavascriptActionImplBase()
        {
            // Base constructors run first, so the services are ready inside any derived
            // constructor body.
            GlobalContainer.RootProvider.ResolveAllServices(this);
        }
    }
}
