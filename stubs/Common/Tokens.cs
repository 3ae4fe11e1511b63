// Stand-in for the maker's token and URL helpers (SelteRo.Common.TokenUtil, UriUtil, ToAbsoluteUrl).
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace SelteRo.Common
{
    public static class TokenUtil
    {
        /// <summary>
        /// Replaces each token written between the two delimiters (e.g. "[]": [Name]) by what
        /// getValue gives for its name, passed through encode when one is given; a token getValue
        /// gives null for stays as written.
        /// </summary>
        public static string Tokenize(string text, Func<string, string> getValue, Func<string, string> encode, string delimiters)
        {
            if (string.IsNullOrEmpty(text) || delimiters == null || delimiters.Length != 2)
                return text;

            var open = Regex.Escape(delimiters[0].ToString());
            var close = Regex.Escape(delimiters[1].ToString());
            return Regex.Replace(text, open + "([^" + close + open + "]+)" + close, match =>
            {
                var value = getValue(match.Groups[1].Value);
                if (value == null)
                    return match.Value;
                return encode == null ? value : encode(value);
            });
        }

        /// <summary>The app's and the common files' paths and URLs by token name; null for other names.</summary>
        public static string ReplaceSharedPathTokens(AppInfo appInfo, string tokenName)
        {
            switch (tokenName?.ToLowerInvariant())
            {
                case "baseurl": return appInfo?.BaseUrl;
                case "basepath": return appInfo?.BasePath;
                case "commonurl": return appInfo?.CommonUrl;
                case "commonpath": return appInfo?.CommonPath;
                default: return null;
            }
        }
    }

    public static class UriUtil
    {
        public static string DropQueryString(string url)
        {
            if (url == null)
                return null;
            var index = url.IndexOfAny(new[] { '?', '#' });
            return index < 0 ? url : url.Substring(0, index);
        }

        public static bool IsAbsoluteUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>True for a relative path that does not start at the site root ("a/b.js", "./b.js").</summary>
        public static bool IsRelativeToCurrentFolder(string url)
        {
            return !string.IsNullOrEmpty(url) && !url.StartsWith("/") && !url.StartsWith("~") && !url.StartsWith("\\") && !url.Contains("://") && !url.StartsWith("//");
        }
    }

    public static class UrlExtensions
    {
        /// <summary>
        /// The URL made absolute against the current request's host (http, or the request's scheme
        /// when useRequestScheme); an absolute URL, or one with no request to go by, stays as is.
        /// </summary>
        public static string ToAbsoluteUrl(this string url, bool useRequestScheme)
        {
            var request = HttpContext.Current?.Request;
            if (url == null || UriUtil.IsAbsoluteUrl(url) || request == null)
                return url;

            var scheme = useRequestScheme ? request.Url.Scheme : Uri.UriSchemeHttp;
            var path = url.StartsWith("~") ? VirtualPathUtility.ToAbsolute(url) : url;
            return scheme + "://" + request.Url.Authority + (path.StartsWith("/") ? "" : "/") + path;
        }
    }
}
