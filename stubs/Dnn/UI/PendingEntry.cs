// Stand-in for DNN's LocaleController (the current locale of a portal) and the UrlUtils members the
// admin pages call (return-URL check, secure connection). PENDING: the DNN part 2 (localization, files)
// brings the full types; reconcile at merge.
using System;
using System.Linq;
using System.Threading;
using System.Web;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.Localization
{
    public class Locale
    {
        public string Code { get; set; }
    }

    public interface ILocaleController
    {
        Locale GetCurrentLocale(int PortalId);
    }

    /// <summary>The current locale is the thread's culture, else the portal's default language.</summary>
    public class LocaleController : ILocaleController
    {
        public Locale GetCurrentLocale(int PortalId)
        {
            var code = Thread.CurrentThread.CurrentCulture.Name;
            if (string.IsNullOrEmpty(code))
                code = PortalController.Instance.GetPortal(PortalId)?.DefaultLanguage;
            return new Locale { Code = code };
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public class UrlUtils
    {
        /// <summary>The URL when it stays on this site (relative, or absolute to the request's host), else "".</summary>
        public static string ValidReturnUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return "";
            url = url.Trim();
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.IndexOf("javascript:", StringComparison.OrdinalIgnoreCase) >= 0)
                return "";
            if (!Uri.TryCreate(url, UriKind.Absolute, out var absolute) || absolute.Scheme == Uri.UriSchemeFile && url.StartsWith("/"))
                return url;
            var host = HttpContext.Current?.Request.Url.Host;
            return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps) &&
                   string.Equals(absolute.Host, host, StringComparison.OrdinalIgnoreCase) ? url : "";
        }

        /// <summary>True for HTTPS, also when an offloading proxy says so in X-Forwarded-Proto.</summary>
        public static bool IsSecureConnectionOrSslOffload(HttpRequest request) =>
            request.IsSecureConnection ||
            string.Equals((request.Headers["X-Forwarded-Proto"] ?? "").Split(',').First().Trim(), "https", StringComparison.OrdinalIgnoreCase);
    }
}
