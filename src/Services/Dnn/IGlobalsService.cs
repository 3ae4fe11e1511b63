using DotNetNuke.Abstractions;
using DotNetNuke.Abstractions.Application;
using System;
using System.Net;

namespace SelteRo.Common2.Services.Dnn
{
    /// <summary>
    /// Service with DNN's Globals common methods
    /// </summary>
    public interface IGlobalsService
    {
        /// <summary>
        /// Upgrade and install state of the DNN instance.
        /// </summary>
        UpgradeStatus Status { get; }

        int AllUsersRoleId { get; }
        /// <summary>
        /// The glb* members give the same built-in roles as strings, either ids or names; the int
        /// properties give their numeric ids.
        /// </summary>
        string glbRoleIdAllUsers { get; }
        string glbRoleAllUsersName { get; }

        int SuperUserRoleId { get; }
        string glbRoleIdSuperUser { get; }
        string glbRoleSuperUserName { get; }

        int UnauthUserRoleId { get; }
        string glbRoleIdUnauthUser { get; }
        string glbRoleUnauthUserName { get; }

        int NothingRoleId { get; }
        string glbRoleIdNothing { get; }
        string DefaultContentPaneName { get; }
        bool IsInstallStatus { get; }
        string ApplicationMapPath { get; }
        string ApplicationPath { get; }

        /// <summary>
        /// Convert a link DNN uses to fully qualified prefix, if needed.
        /// Url="LinkClick(link, tabId, moduleId)="
        /// </summary>
        string LinkClick(string link, int tabId, int moduleId, bool trackClicks);


        /// <summary>
        /// Takes the url as a string; the Uri overload below does the same work.
        /// </summary>
        Uri SetPrintModeOrSkin(string url, bool printMode, bool noSkin);

        /// <summary>
        /// Set print mode for a URI
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="printMode"></param>
        /// <param name="noSkin"></param>
        Uri SetPrintModeOrSkin(Uri uri, bool printMode, bool noSkin);
        /// <summary>
        /// Adds http to a url that has no scheme; the AddHttps variant below picks https or http.
        /// </summary>
        string AddHttp(string uriOrSchemeless);
        string AppVirtualPath { get; }
        string CommonPath { get; }
        string CommonUrl { get; }
        Version DataBaseVersion { get; }
        string CurrentUICulture { get; }
        string CurrentCulture { get; }

        /// <summary>Removes all invalid characters from a module's Name.</summary>
        string CleanName(string moduleName);
        /// <summary>
        /// Creates an outgoing web request for url.
        /// </summary>
        HttpWebRequest GetExternalRequest(string url);
        string ServerName { get; }
        string IISAppName { get; }
        /// <summary>
        /// Builds the page path from the parent page id and the page name.
        /// </summary>
        string GenerateTabPath(int parentId, string tabName);

        /// <summary>
        /// Convert a uri (https?) without scheme to https or http
        /// </summary>
        /// <param name="uriOrSchemeless"></param>
        string AddHttps(string uriOrSchemeless);

        /// <summary>
        /// Get the url for a DNN login page, with optional return url
        /// </summary>
        string LoginURL(string returnUrl, bool overrideSetting);

        /// <summary>
        /// Tells whether content is HTML; the mail service has a method of the same name.
        /// </summary>
        bool IsHtml(string content);

        /// <summary>
        /// Gets the full cache key for a request, as maintained by the DNN base
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        string GetDnnCacheKey(string cacheKey);

        /// <summary>
        /// Us this from the Globals class, even if it's considered 'legacy'
        /// </summary>
        /// <returns></returns>
        bool IsCommunityEdition();
    }
}
