// Stand-in for the maker's XML config folder reader (SelteRo.Common.ConfigFolder): definitions kept in XML *.config files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using PlantAnApp.Lib.Helpers.Serialization;
using System.Xml.Serialization;

namespace SelteRo.Common.ConfigFolder
{
    /// <summary>Where the common folder's files go relative to the app's own.</summary>
    public enum eCommonConfigLoadOrder
    {
        First,
        Last
    }

    /// <summary>
    /// Reads the XML *.config files of a folder. A file holds a root element whose child elements are
    /// the definitions, each read as T; a definition's id is the first non-empty of the id columns.
    /// </summary>
    public class ConfigFolder<T> where T : new()
    {
        private readonly string path;

        public ConfigFolder(string path, string masterKey) : this(path, masterKey, null)
        {
        }

        public ConfigFolder(string path, string masterKey, AppInfo appInfo)
        {
            this.path = path;
            AppInfo = appInfo;
        }

        public AppInfo AppInfo { get; }

        /// <summary>All definitions of the folder's files, in file name order; a later id replaces an earlier one.</summary>
        public IDictionary<string, T> GetItems(Func<T, bool> filter, string idColumns)
        {
            var items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return items;

            foreach (var file in Directory.GetFiles(path, "*.config").Where(f => !f.EndsWith(".json.config", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                foreach (var item in ReadFile(file, filter, idColumns))
                    items[item.Key] = item.Value;
            }

            return items;
        }

        public IDictionary<string, T> ReadFile(string file, Func<T, bool> filter, string idColumns)
        {
            var items = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            var doc = new XmlDocument();
            doc.Load(file);
            if (doc.DocumentElement == null)
                return items;

            var columns = (idColumns ?? "Id").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray();
            foreach (var element in doc.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var serializer = XmlFactory.GetXmlSerializer(typeof(T), new XmlRootAttribute(element.LocalName));
                T item;
                using (var reader = new XmlNodeReader(element))
                    item = (T)serializer.Deserialize(reader);

                if (filter != null && !filter(item))
                    continue;

                var id = columns.Select(c => typeof(T).GetProperty(c)?.GetValue(item, null)?.ToString())
                    .FirstOrDefault(v => !string.IsNullOrEmpty(v));
                if (id == null)
                    throw new InvalidDataException($"A definition in {file} has none of the id columns {idColumns}.");
                items[id] = item;
            }

            return items;
        }
    }
}
