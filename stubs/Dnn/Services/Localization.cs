// Stand-in for DNN's DotNetNuke.Services.Localization: resource texts read from the site's .resx files (the site's built-in en-US texts below them), the portal's locale, system messages with their tokens replaced.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using DotNetNuke.Common;
using DotNetNuke.ComponentModel;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Tokens;

namespace DotNetNuke.Services.Tokens
{
    public enum Scope { NoSettings, Configuration, DefaultSettings, SystemMessages, Debug }
}

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        public const string GlobalResourceFile = "~/App_GlobalResources/GlobalResources.resx";

        public string CurrentCulture => Thread.CurrentThread.CurrentCulture.Name;

        public string CurrentUICulture => Thread.CurrentThread.CurrentUICulture.Name;

        /// <summary>The text of the key in the global resources, in the current UI culture.</summary>
        public static string GetString(string key) => LocalizationProvider.Instance.GetString(key, GlobalResourceFile);

        /// <summary>
        /// The message's text in the language, its tokens replaced: [Portal:property] from the portal, [User:property] from
        /// the user, [Custom:n] (or the given caption) from the custom values. Tokens it cannot fill stay as they are.
        /// </summary>
        public static string GetSystemMessage(string strLanguage, PortalSettings portalSettings, string messageName, UserInfo userInfo,
            string resourceFile, ArrayList custom, string customCaption, int accessingUserID)
        {
            var text = LocalizationProvider.Instance.GetString(messageName, resourceFile, strLanguage, portalSettings);
            if (text == null)
                return null;
            var caption = string.IsNullOrEmpty(customCaption) ? "Custom" : customCaption;
            var culture = string.IsNullOrEmpty(strLanguage) ? Thread.CurrentThread.CurrentUICulture : new CultureInfo(strLanguage);
            var accessingUser = UserController.GetUserById(portalSettings?.PortalId ?? -1, accessingUserID);
            return Regex.Replace(text, @"\[(\w+):([^\]]+)\]", match =>
            {
                var source = match.Groups[1].Value;
                var name = match.Groups[2].Value;
                string value = null;
                if (source.Equals("Portal", StringComparison.OrdinalIgnoreCase) && portalSettings != null)
                    value = name.Equals("URL", StringComparison.OrdinalIgnoreCase) ? portalSettings.PortalAlias?.HTTPAlias
                        : Convert.ToString(typeof(PortalSettings).GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase)?.GetValue(portalSettings), culture);
                else if (source.Equals("User", StringComparison.OrdinalIgnoreCase) && userInfo != null)
                {
                    var notFound = false;
                    var found = userInfo.GetProperty(name, "", culture, accessingUser, Scope.SystemMessages, ref notFound);
                    value = notFound ? null : found;
                }
                else if (source.Equals(caption, StringComparison.OrdinalIgnoreCase) && custom != null && int.TryParse(name, out var index) && index >= 0 && index < custom.Count)
                    value = Convert.ToString(custom[index], culture);
                return value ?? match.Value;
            });
        }
    }

    public class Locale
    {
        public string Code { get; set; }
    }

    public interface ILocaleController
    {
        Locale GetCurrentLocale(int PortalId);
    }

    /// <summary>Each portal of the stand-in site has one language, its default language.</summary>
    public class LocaleController : ComponentBase<ILocaleController, LocaleController>, ILocaleController
    {
        public Locale GetCurrentLocale(int PortalId) =>
            new Locale { Code = PortalController.Instance.GetPortal(PortalId)?.DefaultLanguage ?? "en-US" };
    }

    public interface ILocalizationProvider
    {
        string GetString(string key, string resourceFileRoot);
        string GetString(string key, string resourceFileRoot, string language);
        string GetString(string key, string resourceFileRoot, string language, PortalSettings portalSettings);
        Dictionary<string, string> GetCompiledResourceFile(PortalSettings portalSettings, string resourceFile, string locale);
    }

    /// <summary>
    /// Reads resource files of the site folder ("~/", "/" or "\" relative; any letter case, as on Windows): for a root "X.resx" the texts of "X.resx", then
    /// "X.{language}.resx", "X.{language}.Host.resx" and "X.{language}.Portal-{id}.resx", each later file overriding the
    /// earlier ones. The global resources start from the site's built-in en-US texts.
    /// </summary>
    public class LocalizationProvider : ComponentBase<ILocalizationProvider, LocalizationProvider>, ILocalizationProvider
    {
        public string GetString(string key, string resourceFileRoot) => GetString(key, resourceFileRoot, null, null);

        public string GetString(string key, string resourceFileRoot, string language) => GetString(key, resourceFileRoot, language, null);

        /// <summary>The key's text, null when no file holds it; a key without "." is also looked for as "key.Text".</summary>
        public string GetString(string key, string resourceFileRoot, string language, PortalSettings portalSettings)
        {
            var texts = GetCompiledResourceFile(portalSettings ?? PortalSettings.Current, resourceFileRoot ?? Localization.GlobalResourceFile,
                string.IsNullOrEmpty(language) ? Thread.CurrentThread.CurrentUICulture.Name : language);
            if (key == null)
                return null;
            return texts.TryGetValue(key, out var text) || (!key.Contains(".") && texts.TryGetValue(key + ".Text", out text)) ? text : null;
        }

        public Dictionary<string, string> GetCompiledResourceFile(PortalSettings portalSettings, string resourceFile, string locale)
        {
            var root = (resourceFile ?? "").Replace('\\', '/');
            root = root.StartsWith("~/") ? root.Substring(2) : root.TrimStart('/');
            var isGlobal = string.Equals("~/" + root, Localization.GlobalResourceFile, StringComparison.OrdinalIgnoreCase);
            root = Path.Combine(Globals.ApplicationMapPath, root.Replace('/', Path.DirectorySeparatorChar));
            if (root.EndsWith(".resx", StringComparison.OrdinalIgnoreCase))
                root = root.Substring(0, root.Length - 5);

            var texts = isGlobal
                ? new Dictionary<string, string>(InMemorySite.GlobalResources, StringComparer.OrdinalIgnoreCase)
                : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var files = new List<string> { root + ".resx" };
            if (!string.IsNullOrEmpty(locale))
            {
                files.Add(root + "." + locale + ".resx");
                files.Add(root + "." + locale + ".Host.resx");
                if (portalSettings != null)
                    files.Add(root + "." + locale + ".Portal-" + portalSettings.PortalId + ".resx");
            }
            foreach (var file in files.Select(f => Find(f, true)).Where(f => f != null))
                foreach (var data in ReadResx(file))
                    texts[data.Key] = data.Value;
            return texts;
        }

        /// <summary>The file (or folder) as the site's Windows file system finds it, whatever the letter case; null when there is none.</summary>
        private static string Find(string path, bool file)
        {
            if (file ? File.Exists(path) : Directory.Exists(path))
                return path;
            var parent = Path.GetDirectoryName(path);
            var foundParent = string.IsNullOrEmpty(parent) ? null : Find(parent, false);
            if (foundParent == null)
                return null;
            return (file ? Directory.EnumerateFiles(foundParent) : Directory.EnumerateDirectories(foundParent))
                .FirstOrDefault(e => string.Equals(Path.GetFileName(e), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<KeyValuePair<string, string>> ReadResx(string file)
        {
            using (var reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                return XDocument.Load(reader).Root?.Elements("data")
                    .Where(d => d.Attribute("name") != null && d.Element("value") != null)
                    .Select(d => new KeyValuePair<string, string>((string)d.Attribute("name"), (string)d.Element("value")))
                    .ToList() ?? new List<KeyValuePair<string, string>>();
        }
    }
}
