// Stand-in for the maker's page helpers that the admin pages call (SelteRo.Common.HostingUtils,
// LocaleUtils, DnnUrl): the trust level the site runs in, the culture an alias names, a DNN page URL.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Web;
using DotNetNuke.Entities.Portals;

namespace SelteRo.Common
{
    public static class HostingUtils
    {
        /// <summary>The highest ASP.NET hosting permission level the code is granted.</summary>
        public static AspNetHostingPermissionLevel GetCurrentTrustLevel()
        {
            foreach (var level in new[] { AspNetHostingPermissionLevel.Unrestricted, AspNetHostingPermissionLevel.High, AspNetHostingPermissionLevel.Medium, AspNetHostingPermissionLevel.Low, AspNetHostingPermissionLevel.Minimal })
            {
                try
                {
                    new AspNetHostingPermission(level).Demand();
                    return level;
                }
                catch (SecurityException)
                {
                }
            }
            return AspNetHostingPermissionLevel.None;
        }
    }

    public static class LocaleUtils
    {
        /// <summary>The alias's culture: its own CultureCode, else a culture as last path segment ("site.com/fr-FR"); null when none.</summary>
        public static string ParseCultureCodeFromAlias(PortalSettings portalSettings)
        {
            var alias = portalSettings?.PortalAlias;
            if (alias == null)
                return null;
            if (!string.IsNullOrEmpty(alias.CultureCode))
                return alias.CultureCode;
            var slash = (alias.HTTPAlias ?? "").TrimEnd('/').LastIndexOf('/');
            if (slash < 0)
                return null;
            var segment = alias.HTTPAlias.TrimEnd('/').Substring(slash + 1);
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures).Any(c => string.Equals(c.Name, segment, StringComparison.OrdinalIgnoreCase)) ? segment : null;
        }
    }

    /// <summary>
    /// A DNN page URL: its path, whose "language/{code}" pair gives the Locale, and its query.
    /// </summary>
    public class DnnUrl
    {
        private readonly Uri url;
        private readonly List<string> segments;

        public DnnUrl(Uri url, char separator)
        {
            this.url = url;
            segments = url.AbsolutePath.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries).ToList();
            QueryString = HttpUtility.ParseQueryString(url.Query);
            var at = segments.FindIndex(s => string.Equals(s, "language", StringComparison.OrdinalIgnoreCase));
            if (at >= 0 && at + 1 < segments.Count)
            {
                Locale = segments[at + 1];
                segments.RemoveRange(at, 2);
            }
        }

        public NameValueCollection QueryString { get; }

        /// <summary>Empty or null: the URL carries no language.</summary>
        public string Locale { get; set; }

        /// <summary>
        /// The URL again, the path joined by the separator; queryInPath puts the query pairs into the path as
        /// key{sep}value; lowerCase lowers the path.
        /// </summary>
        public string Build(UriKind kind, bool queryInPath, bool lowerCase, char separator)
        {
            var path = new List<string>(segments);
            var page = path.Count > 0 && path[path.Count - 1].Contains('.') ? path[path.Count - 1] : null;
            if (page != null)
                path.RemoveAt(path.Count - 1);
            if (!string.IsNullOrEmpty(Locale))
                path.AddRange(new[] { "language", Locale });
            var query = QueryString.AllKeys.Where(k => k != null).ToList();
            if (queryInPath)
                foreach (var key in query)
                    path.AddRange(new[] { HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(QueryString[key]) });
            if (page != null)
                path.Add(page);

            var built = separator + string.Join(separator.ToString(), path);
            if (lowerCase)
                built = built.ToLowerInvariant();
            if (!queryInPath && query.Count > 0)
                built += "?" + string.Join("&", query.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(QueryString[k])));
            return kind == UriKind.Absolute ? url.GetLeftPart(UriPartial.Authority) + built : built;
        }
    }
}
