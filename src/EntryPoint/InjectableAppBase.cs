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
    /// App injectable using Common2 DI
    /// </summary>
    public abstract class InjectableAppBase : IoCInjectable, IApp
    {
        /// <summary>
        /// Each app supplies its own AppInfo.
        /// </summary>
        public abstract AppInfo AppInfo { get; protected set; }

        public InjectableAppBase()
            : this(false)
        {
        }

        /// <param name="disableResolve">This is required for App Modules components which are not created in ScopedContext</param>
        public InjectableAppBase(bool disableResolve)
            : base(disableResolve, false)
        {
        }
    }
}
