namespace SelteRo.Common2.Api.MethodAccess
{
    using DotNetNuke.Abstractions.Portals;
    using DotNetNuke.Entities.Modules;
    using DotNetNuke.Entities.Tabs;
    using DotNetNuke.Entities.Users;

    /// <summary>
    /// Decides whether a user may call an API method in the context of a portal, tab and module.
    /// </summary>
    public interface IApiMethodAccess
    {
        bool HasAccess(IPortalSettings portal, UserInfo user, TabInfo tabInfo, ModuleInfo moduleInfo);
    }
}
