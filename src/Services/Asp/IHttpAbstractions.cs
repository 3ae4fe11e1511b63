/*
 * Declares the interfaces that stand between the code and the ASP.NET HTTP context: request,
 * response, session and per-context items, plus web.config settings, runtime paths and
 * environment, frame-embedding policy and static-file detection. IHttpContextService groups
 * Request, Response, Session and Items behind one disposable object. The frame policy provider and
 * the module helper are each obtained from a factory given a concrete HttpContext.
 */
using SelteRo.Common2.Model.Asp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net.Http;
using System.Web;
using System.Web.Configuration;

namespace SelteRo.Common2.Services.Asp
{
    public interface IHttpContextRequest
    {
        NameValueCollection Headers { get; }
        NameValueCollection Params { get; }
        NameValueCollection Form { get; }
        NameValueCollection QueryString { get; }
        HttpCookieCollection Cookies { get; }
        string HttpMethod { get; }
        Uri Url { get; }
        string RawUrl { get; }
        string AppRelativeCurrentExecutionFilePath { get; }
        bool IsSecureConnection { get; }
    }

    public interface IHttpContextResponse
    {
        NameValueCollection Headers { get; }
        bool HeadersWritten { get; }
        HttpCookieCollection Cookies { get; }
        bool IsClientConnected { get; }

        void Redirect(string url, bool endResponse);
        void SetCookie(HttpCookie cookie);
    }

    /// <summary>
    /// A IHttpContextService implementation, saving information for each httpcontext
    /// </summary>
    public interface IHttpContextService : IHttpContextBaseService, IDisposable
    {
        IDictionary Items { get; }
        IHttpContextRequest Request { get; }
        IHttpContextResponse Response { get; }
        IHttpContextSession Session { get; }

        /// <summary>
        /// Reported separately from Session, so callers can test it before they read or write
        /// session values.
        /// </summary>
        bool HasSessionSupport { get; }
    }

    public interface IHttpContextSession
    {
        /// <summary>
        /// Values are stored and returned as object, so callers cast to the type they stored.
        /// </summary>
        object this[string name] { get; set; }
        void Remove(string name);
    }

    public interface IWebConfiguration
    {
        string GetAppSetting(string settingName);

        /// <summary>
        /// Plural counterpart of GetAppSetting for the same setting name, returning several values
        /// as an array.
        /// </summary>
        string[] GetAppSettingValues(string settingName);

        /// <summary>
        /// Get a map of all the connectionstrings from the current web.config.
        /// </summary>
        /// <returns></returns>
        IEnumerable<ConnectionStringSettings> GetConnectionStrings();

        /// <summary>
        /// Get the settings for a single connectionstring.
        /// </summary>
        /// <returns></returns>
        ConnectionStringSettings GetConnectionString(string connectionStringName);

        /// <summary>
        /// Gets the decryption key, used for machine key decryption
        /// </summary>
        /// <returns></returns>
        string GetDecryptionKey();
    }

    public interface IHttpFramePolicyProvider
    {
        void SetPolicyForEmbed();
        void MarkRequestForEmbed();
    }

    public interface IHttpFramePolicyProviderFactory
    {
        /// <summary>
        /// The factory receives the HttpContext, so each provider it returns works against the
        /// context it was created for.
        /// </summary>
        IHttpFramePolicyProvider Create(HttpContext httpContext);
    }

    public interface IHttpModuleHelper
    {
        bool IsStaticFileOrInstallRequest();
    }

    public interface IHttpModuleHelperFactory
    {
        /// <summary>
        /// The factory receives the HttpContext, so each helper answers for the request it was
        /// created with.
        /// </summary>
        IHttpModuleHelper Create(HttpContext httpContext);
    }

    public interface IHttpRuntimeService
    {
        string AppDomainAppVirtualPath { get; }

        string AppDomainAppPath { get; }

        string GetEnvironmentVariable(string variableName);

        bool IsAzureAppService();
    }
}
