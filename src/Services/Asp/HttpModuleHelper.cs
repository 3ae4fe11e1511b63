/*
 * Decides whether an HTTP module should skip the current request. It skips during installation,
 * for static-file extensions, for .axd handlers, and for paths that IsValidUrl rejects.
 * IsStaticFileOrInstallRequest joins these with short-circuit OR, so the install check runs first
 * and each path check runs only if the earlier ones were false.
 */
using System;
using System.Linq;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.Services.Logging;

namespace SelteRo.Common2.Services.Asp
{
    public class HttpModuleHelper : IHttpModuleHelper
    {
        private readonly IGlobalsService globalsService;
        private readonly IHttpContextService httpContextService;

        public HttpModuleHelper(IGlobalsService globalsService, IHttpContextService httpContextService)
        {
            this.globalsService = globalsService;
            this.httpContextService = httpContextService;
        }

        public bool IsStaticFileOrInstallRequest()
        {
            // The last check trims the leading '~', so "~/install/x" is tested as "/install/x".
            if (globalsService.IsInstallStatus ||
                this.IsStaticResource(httpContextService.Request.Url.LocalPath) ||
                this.IsHandler(httpContextService.Request.Url.LocalPath) ||
                !this.IsValidUrl(this.httpContextService.Request.AppRelativeCurrentExecutionFilePath.TrimStart('~')))
            {
                return true;
            }

            return false;
        }

        private bool IsStaticResource(string localPath)
        {
            // Suffix checks ignore case, so "LOGO.PNG" counts. LocalPath excludes the query
            // string, so a query string does not affect the match.
            return new[]
            {
                ".gif",
                ".ico",
                ".jpg",
                ".jpeg",
                ".png",
                ".css",
                ".js",
                ".eot",
                ".ttf",
                ".woff",
                ".woff2",
                ".ico",
                ".txt"
            }.Any(x => localPath.EndsWith(x, StringComparison.OrdinalIgnoreCase));
        }

        private bool IsHandler(string localPath)
        {
            return new[]
            {
                ".axd"
            }.Any(x => localPath.EndsWith(x, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Returns false for anything under "/install/" or ending in "captcha.aspx", both
        /// case-insensitive. The prefix needs its trailing slash, so "/installer" passes.
        /// </summary>
        private bool IsValidUrl(string appRelativePath)
        {
            if (appRelativePath.StartsWith("/install/", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (appRelativePath.EndsWith("captcha.aspx", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return true;
        }
    }
}
