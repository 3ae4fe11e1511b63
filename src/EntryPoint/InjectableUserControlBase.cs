/*
 * Base for DNN user controls that resolves the instance's services from the HTTP-context provider
 * at construction, the same way the page and skin bases do.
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

namespace SelteRo.Common2.EntryPoint
{
    /// <summary>
    /// Controls that allow DI
    /// </summary>
    public class InjectableUserControlBase : DotNetNuke.Framework.UserControlBase
    {
        public InjectableUserControlBase()
        {
            // Runs in the constructor, so the services exist before the control's Init and Load
            // events.
            GlobalContainer.HttpContextProvider.ResolveAllServices(this);
        }
    }

}
