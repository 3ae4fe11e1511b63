// Stand-in for DNN's DotNetNuke.Common.Utilities helpers that src calls (null values, HTML and XML text, URL parameters, folder paths, the decryption key, filling objects from data readers).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace DotNetNuke.Common.Utilities
{
    public class Null
    {
        public const int NullInteger = -1;
    }

    public class HtmlUtils
    {
        public static bool IsHtml(string text) => !string.IsNullOrEmpty(text) && Regex.IsMatch(text, "<[a-zA-Z/!][^>]*>");

        public static string StripTags(string html, bool retainSpace) => Regex.Replace(html ?? "", "<[^>]*>", retainSpace ? " " : "");

        /// <summary>The HTML without its style elements and style attributes.</summary>
        public static string RemoveInlineStyle(string html) =>
            Regex.Replace(Regex.Replace(html ?? "", @"<style[^>]*>.*?</style>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline),
                @"\sstyle\s*=\s*(""[^""]*""|'[^']*'|[^\s>]*)", "", RegexOptions.IgnoreCase);

        /// <summary>Line breaks and paragraph ends as new lines; without retainSpace, other runs of white space as one space.</summary>
        public static string FormatText(string html, bool retainSpace)
        {
            var text = retainSpace ? html ?? "" : Regex.Replace(html ?? "", @"\s+", " ");
            return Regex.Replace(text, @"<br\s*/?>|</p>", "\n", RegexOptions.IgnoreCase);
        }
    }

    public class UrlUtils
    {
        /// <summary>The value decrypted with the key from URL-safe Base64 (as file tickets carry it).</summary>
        public static string DecryptParameter(string value, string encryptionKey) =>
            Security.FIPSCompliant.DecryptAES(value.Replace('-', '+').Replace('_', '/').Replace("%3d", "="), encryptionKey, Entities.Host.Host.GUID);

        /// <summary>The URL when it stays on this site (a local path or the request's host), else "".</summary>
        public static string ValidReturnUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return "";
            if (url.StartsWith("/") && !url.StartsWith("//") && !url.StartsWith("/\\"))
                return url;
            var host = System.Web.HttpContext.Current?.Request.Url.Host;
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, host, StringComparison.OrdinalIgnoreCase) ? url : "";
        }

        /// <summary>A secure connection, or one a proxy in front ended with SSL (the host's "SSLOffloadHeader" names its header).</summary>
        public static bool IsSecureConnectionOrSslOffload(System.Web.HttpRequest request)
        {
            if (request.IsSecureConnection)
                return true;
            var header = new Entities.Controllers.HostSettingsService().GetString("SSLOffloadHeader", "");
            return header.Length > 0 && !string.IsNullOrEmpty(request.Headers[header]);
        }
    }

    public class XmlUtils
    {
        /// <summary>The text without the characters XML does not allow.</summary>
        public static string RemoveInvalidXmlCharacters(string content) =>
            content == null ? null : new string(content.Where(XmlConvert.IsXmlChar).ToArray());

        /// <summary>The text as a CDATA section.</summary>
        public static string XMLEncode(string html) => "<![CDATA[" + html + "]]>";
    }

    public class Config
    {
        /// <summary>The site's decryption key (set at start).</summary>
        public static string DecryptionKey { get; set; }

        public static string GetDecryptionkey() => DecryptionKey;
    }

    public interface IPathUtils
    {
        string FormatFolderPath(string folderPath);
    }

    public class PathUtils : ComponentModel.ComponentBase<IPathUtils, PathUtils>, IPathUtils
    {
        /// <summary>The folder path with "/" separators and a trailing "/"; "" for the root.</summary>
        public string FormatFolderPath(string folderPath)
        {
            var path = (folderPath ?? "").Trim().Replace('\\', '/');
            return path.Length == 0 || path.EndsWith("/") ? path : path + "/";
        }
    }

    public class CBO
    {
        /// <summary>One object per row, its writable properties filled from the columns of the same name; the reader is closed.</summary>
        public static List<T> FillCollection<T>(IDataReader dr)
        {
            var items = new List<T>();
            using (dr)
            {
                var properties = typeof(T).GetProperties().Where(p => p.CanWrite).ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);
                while (dr.Read())
                {
                    var item = Activator.CreateInstance<T>();
                    for (var i = 0; i < dr.FieldCount; i++)
                        if (!dr.IsDBNull(i) && properties.TryGetValue(dr.GetName(i), out var property))
                        {
                            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                            var value = dr.GetValue(i);
                            property.SetValue(item, type.IsEnum ? Enum.ToObject(type, value) : type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type));
                        }
                    items.Add(item);
                }
            }
            return items;
        }
    }
}

namespace DotNetNuke.Common.Extensions
{
    /// <summary>Stand-in for DNN's extension namespace (imported by src, no member used).</summary>
    public static class ObjectExtensions
    {
    }
}

namespace DotNetNuke.Collections
{
    /// <summary>Stand-in for DNN's collections namespace (imported by src, no member used).</summary>
    public static class CollectionExtensions
    {
    }
}
