// Stand-in for DNN's DotNetNuke.Common.Utilities helpers that src calls (null values, HTML and XML text, the decryption key, filling objects from data readers).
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
