// Stand-in for the maker's helper library (PlantAnApp.Lib.Helpers.*): the helpers src calls.
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace PlantAnApp.Lib.Helpers.Types.Extensions
{
    public static class Extensions
    {
        public static bool IsNullOrWhitespace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static string[] SplitAndTrim(this string value, char[] separators, StringSplitOptions options = StringSplitOptions.RemoveEmptyEntries)
        {
            if (value == null)
                return new string[0];
            var parts = value.Split(separators).Select(p => p.Trim());
            return (options == StringSplitOptions.RemoveEmptyEntries ? parts.Where(p => p.Length > 0) : parts).ToArray();
        }

        public static bool ToBool(this object value)
        {
            if (value == null)
                return false;
            if (value is bool b)
                return b;
            var text = value.ToString().Trim();
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("on", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDirectory(this ZipArchiveEntry entry) => entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\");
    }
}

namespace PlantAnApp.Lib.Helpers.Types.Converters
{
    public static class HexStrings
    {
        public static byte[] HexStringToByteArray(string hex)
        {
            if (hex == null || hex.Length % 2 != 0)
                throw new ArgumentException("A hex string has an even number of digits.", nameof(hex));
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public static string ByteArrayToHexString(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));
    }
}

namespace PlantAnApp.Lib.Helpers.Serialization
{
    public static class XmlFactory
    {
        private static readonly ConcurrentDictionary<string, XmlSerializer> Serializers = new ConcurrentDictionary<string, XmlSerializer>();

        public static XmlSerializer GetXmlSerializer(Type type, XmlRootAttribute root)
        {
            var key = type.AssemblyQualifiedName + "|" + root?.ElementName;
            return Serializers.GetOrAdd(key, _ => root == null ? new XmlSerializer(type) : new XmlSerializer(type, root));
        }
    }
}
