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
    /// Base class to allow DI on DNN Skin Objects
    /// </summary>
    public class InjectableSkinContainer : DotNetNuke.UI.Containers.Container
    {
        public InjectableSkinContainer()
        {
            // Resolved per request, from the HTTP context provider.
            GlobalContainer.HttpContextProvider.ResolveAllServices(this);
        }
    }

    /// <summary>
    /// Base class to allow DI on DNN Skin Objects
    /// </summary>
    public class InjectableSkinView : DotNetNuke.UI.Skins.Skin
    {
        public InjectableSkinView()
        {
            // Same per-request resolution as the container above.
            GlobalContainer.HttpContextProvider.ResolveAllServices(this);
        }
    }
}
