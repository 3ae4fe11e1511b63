// Stand-in for DNN's DotNetNuke.Abstractions contracts (portals, users, logging, navigation, application) that src calls.
using System;
using System.Collections.Generic;

namespace DotNetNuke.Abstractions
{
    using DotNetNuke.Abstractions.Portals;

    public interface INavigationManager
    {
        string NavigateURL();
        string NavigateURL(int tabID);
        string NavigateURL(int tabID, bool isSuperTab);
        string NavigateURL(string controlKey);
        string NavigateURL(string controlKey, params string[] additionalParameters);
        string NavigateURL(int tabID, string controlKey);
        string NavigateURL(int tabID, string controlKey, params string[] additionalParameters);
        string NavigateURL(int tabID, IPortalSettings settings, string controlKey, params string[] additionalParameters);
        string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, params string[] additionalParameters);
        string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, params string[] additionalParameters);
        string NavigateURL(int tabID, bool isSuperTab, IPortalSettings settings, string controlKey, string language, string pageName, params string[] additionalParameters);
    }
}

namespace DotNetNuke.Abstractions.Application
{
    public enum UpgradeStatus { None, Install, Upgrade, Error, Unknown }

    public interface IApplicationInfo
    {
        string Name { get; }
    }

    public interface IApplicationStatusInfo
    {
        UpgradeStatus Status { get; }
        Version DatabaseVersion { get; }
        string ApplicationMapPath { get; }
    }
}

namespace DotNetNuke.Abstractions.Portals
{
    /// <summary>
    /// DNN's IPortalSettings declares many more members; this stub has only these six.
    /// </summary>
    public interface IPortalSettings
    {
        int PortalId { get; }
        string PortalName { get; }
        string CultureCode { get; }
        string HomeDirectory { get; }
        string HomeDirectoryMapPath { get; }
        string AdministratorRoleName { get; }
    }

    public interface IPortalInfo
    {
        int PortalId { get; }
    }

    public interface IPortalAliasInfo
    {
        string HttpAlias { get; set; }
        int PortalAliasId { get; }
        int PortalId { get; }
        bool IsPrimary { get; }
        string CultureCode { get; }
    }

    public interface IPortalAliasService
    {
        IPortalAliasInfo GetPortalAlias(string alias);
        IPortalAliasInfo GetPortalAliasByPortalAliasId(int portalAliasId);
        IDictionary<string, IPortalAliasInfo> GetPortalAliases();
        IEnumerable<IPortalAliasInfo> GetPortalAliasesByPortalId(int portalId);
    }
}

namespace DotNetNuke.Abstractions.Users
{
    /// <summary>
    /// DNN's IUserInfo has many more members than these two.
    /// </summary>
    public interface IUserInfo
    {
        int UserID { get; }
        Guid PasswordResetToken { get; }
    }
}

namespace DotNetNuke.Abstractions.Logging
{
    using DotNetNuke.Abstractions.Portals;

    /// <summary>
    /// DNN's EventLogType has many more values, so the numbers behind these names need not match
    /// DNN's.
    /// </summary>
    public enum EventLogType
    {
        ADMIN_ALERT, HOST_ALERT, USER_CREATED, USER_DELETED, LOGIN_SUCCESS, LOGIN_FAILURE,
        TAB_CREATED, TAB_DELETED, MODULE_CREATED, MODULE_UPDATED, MODULE_DELETED, ROLE_CREATED
    }

    public interface ILogDetailInfo
    {
        string PropertyName { get; }
        string PropertyValue { get; }
    }

    public interface ILogProperties : IEnumerable<ILogDetailInfo>
    {
        string Summary { get; }
    }

    public interface IExceptionInfo
    {
        string ExceptionHash { get; }
    }

    public interface ILogInfo
    {
        string LogGuid { get; }
        string LogFileId { get; }
        string LogTypeKey { get; }
        string LogUserName { get; }
        string LogPortalName { get; }
        DateTime LogCreateDate { get; }
        ILogProperties LogProperties { get; }
        IExceptionInfo Exception { get; }
        string LogServerName { get; }
    }

    public interface ILogTypeInfo
    {
        string LogTypeCssClass { get; }
        string LogTypeFriendlyName { get; }
    }

    public interface IEventLogger
    {
        void AddLog(object businessObject, IPortalSettings portalSettings, int userID, string userName, EventLogType logType);
    }
}

// Namespaces src imports without naming a member: one contract each.
namespace DotNetNuke.Abstractions.Clients
{
    public interface IClientResourceController { }
}

namespace DotNetNuke.Abstractions.Localization
{
    /// <summary>
    /// Empty here, unlike DNN's ILocalizationManager, which declares members.
    /// </summary>
    public interface ILocalizationManager { }
}

namespace DotNetNuke.Abstractions.Modules
{
    public interface IModuleInfo { }
}

namespace DotNetNuke.Abstractions.Pages
{
    public interface IPageService { }
}
