// Stand-in for DNN's user control bases: DotNetNuke.Framework.UserControlBase, the module control base
// PortalModuleBase with its module instance context, and the skin and container bases.
using System.Web.UI;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Framework
{
    /// <summary>A user control that knows the portal settings of the current request.</summary>
    public class UserControlBase : UserControl
    {
        public PortalSettings PortalSettings => PortalSettings.Current;
    }
}

namespace DotNetNuke.Entities.Modules
{
    using DotNetNuke.Framework;

    /// <summary>The module a control was loaded for, set by the page that loads the control.</summary>
    public class ModuleInstanceContext
    {
        public ModuleInfo Configuration { get; set; }

        public int ModuleId => Configuration?.ModuleID ?? -1;

        public int TabId => Configuration?.TabID ?? -1;

        public int PortalId => Configuration?.PortalID ?? PortalSettings.Current?.PortalId ?? -1;
    }

    /// <summary>The base of a module's view and edit controls.</summary>
    public class PortalModuleBase : UserControlBase
    {
        public ModuleInstanceContext ModuleContext { get; } = new ModuleInstanceContext();

        public ModuleInfo ModuleConfiguration
        {
            get => ModuleContext.Configuration;
            set => ModuleContext.Configuration = value;
        }

        public int PortalId => ModuleContext.PortalId;

        public int TabId => ModuleContext.TabId;

        public int ModuleId => ModuleContext.ModuleId;

        public UserInfo UserInfo => UserController.Instance.GetCurrentUserInfo();
    }
}

namespace DotNetNuke.UI.Skins
{
    /// <summary>The base of a page's skin control.</summary>
    public class Skin : DotNetNuke.Framework.UserControlBase
    {
    }
}

namespace DotNetNuke.UI.Containers
{
    /// <summary>The base of the container control around a module.</summary>
    public class Container : DotNetNuke.Framework.UserControlBase
    {
    }
}
