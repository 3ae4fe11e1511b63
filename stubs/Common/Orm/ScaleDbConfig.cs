// Stand-in for the maker's ORM settings tables (SelteRo.Common.Orm.ScaleConfig): a config object whose Setting<T> properties are rows of a settings table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace SelteRo.Common.Orm.ScaleConfig
{
    public interface ISetting
    {
        string Name { get; set; }
        object ValueObj { get; set; }
        bool CanOverride { get; set; }
        bool Inherit { get; set; }
        DateTime LastModified { get; set; }
        int? LastModifiedBy { get; set; }
    }

    public class Setting<T> : ISetting
    {
        public string Name { get; set; }
        public T Value { get; set; }
        public bool CanOverride { get; set; }
        public bool Inherit { get; set; }
        public DateTime LastModified { get; set; } = DateTime.Now;
        public int? LastModifiedBy { get; set; }

        /// <summary>The value untyped; a stored value of another type is converted to T.</summary>
        public object ValueObj
        {
            get => Value;
            set => Value = Convert(value);
        }

        private static T Convert(object value)
        {
            if (value == null)
                return default(T);
            if (value is T typed)
                return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is string text)
                return (T)TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
            return target.IsEnum ? (T)Enum.ToObject(target, value) : (T)System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Settings of one section (the key columns GetSectionData gives) in a settings table with the
    /// columns Name, Value, CanOverride, Inherit, LastModified, LastModifiedBy. Properties typed
    /// as a setting are the table fields; other names are kept in DynamicSettings. Until a
    /// derived class stores elsewhere, the rows are kept in memory.
    /// </summary>
    public class ScaleDbConfig
    {
        private static readonly ConcurrentDictionary<string, Dictionary<string, ISetting>> MemoryTable = new ConcurrentDictionary<string, Dictionary<string, ISetting>>();

        public ScaleDbConfig(string tableName)
        {
            TableName = tableName;
        }

        public string TableName { get; }

        /// <summary>The key columns and values of this section (filled by the derived class).</summary>
        protected IDictionary<string, object> SectionData { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public IDictionary<string, ISetting> DynamicSettings { get; } = new Dictionary<string, ISetting>(StringComparer.OrdinalIgnoreCase);

        public IEnumerable<PropertyInfo> DbFields => GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => typeof(ISetting).IsAssignableFrom(p.PropertyType) && p.CanRead && p.CanWrite);

        public IDictionary<string, PropertyInfo> DbFieldsByName => DbFields.ToDictionary(p => p.Name, StringComparer.OrdinalIgnoreCase);

        public virtual IDictionary<string, dynamic> GetSectionData() => new Dictionary<string, dynamic>(SectionData, StringComparer.OrdinalIgnoreCase);

        public string BuildCacheKey(IDictionary<string, dynamic> sectionData)
        {
            return TableName + "|" + string.Join("|", sectionData.OrderBy(k => k.Key, StringComparer.OrdinalIgnoreCase)
                .Select(k => k.Key.ToLowerInvariant() + "=" + System.Convert.ToString((object)k.Value, CultureInfo.InvariantCulture)));
        }

        /// <summary>Reads the section's settings into the setting properties and DynamicSettings.</summary>
        public void Load()
        {
            var fields = DbFieldsByName;
            foreach (var setting in GetFromDb(GetSectionData()))
            {
                if (fields.TryGetValue(setting.Name, out var field))
                {
                    var typed = field.PropertyType.IsInstanceOfType(setting) ? setting : (ISetting)Activator.CreateInstance(field.PropertyType);
                    Copy(setting, typed);
                    field.SetValue(this, typed);
                }
                else
                {
                    DynamicSettings[setting.Name] = setting;
                }
            }
        }

        /// <summary>Stores every setting property and dynamic setting of the section.</summary>
        public void Save()
        {
            var fields = DbFieldsByName;
            var settings = DbFields.Select(f => ToISettingWithName(f, this))
                .Concat(DynamicSettings.Values.Where(s => !fields.ContainsKey(s.Name)));
            SaveToDb(GetSectionData(), settings.ToList());
        }

        /// <summary>Called when the section has no stored settings yet.</summary>
        public virtual void OnNew()
        {
        }

        public static ISetting ToISettingWithName(PropertyInfo field, ScaleDbConfig config)
        {
            var setting = field.GetValue(config) as ISetting;
            if (setting == null)
            {
                setting = (ISetting)Activator.CreateInstance(field.PropertyType);
                field.SetValue(config, setting);
            }
            setting.Name = field.Name;
            return setting;
        }

        /// <summary>SQL that updates the setting's row of the section, inserting it when missing.</summary>
        public void AppendField(StringBuilder sb, ISetting setting, IDictionary<string, dynamic> sectionData)
        {
            var where = string.Join(" AND ", sectionData.Select(k => SqlLiteral.Column(k.Key) + " = " + SqlLiteral.Of((object)k.Value))
                .Concat(new[] { "[Name] = " + SqlLiteral.Of(setting.Name) }));
            sb.AppendLine("UPDATE " + TableName + " SET [Value] = " + SqlLiteral.Of(setting.ValueObj)
                + ", [CanOverride] = " + SqlLiteral.Of(setting.CanOverride) + ", [Inherit] = " + SqlLiteral.Of(setting.Inherit)
                + ", [LastModified] = " + SqlLiteral.Of(setting.LastModified) + ", [LastModifiedBy] = " + SqlLiteral.Of(setting.LastModifiedBy)
                + " WHERE " + where);
            sb.AppendLine("IF @@ROWCOUNT = 0");
            sb.AppendLine("INSERT INTO " + TableName + " (" + string.Join(",", sectionData.Keys.Select(SqlLiteral.Column))
                + (sectionData.Count > 0 ? "," : "") + "[Name],[Value],[CanOverride],[Inherit],[LastModified],[LastModifiedBy]) VALUES "
                + AppendFieldValues(setting, sectionData.Values.ToList()));
        }

        /// <summary>One VALUES tuple: the section values, then Name, Value, CanOverride, Inherit, LastModified, LastModifiedBy.</summary>
        public string AppendFieldValues(ISetting setting, IList<dynamic> sectionValues)
        {
            var values = sectionValues.Select(v => (object)v)
                .Concat(new object[] { setting.Name, setting.ValueObj, setting.CanOverride, setting.Inherit, setting.LastModified, setting.LastModifiedBy });
            return "(" + string.Join(",", values.Select(SqlLiteral.Of)) + ")";
        }

        protected virtual IEnumerable<ISetting> GetFromDb(IDictionary<string, dynamic> sectionData)
        {
            if (MemoryTable.TryGetValue(BuildCacheKey(sectionData), out var stored))
            {
                lock (stored)
                    return stored.Values.ToList();
            }
            OnNew();
            return new List<ISetting>();
        }

        protected virtual void SaveToDb(IDictionary<string, dynamic> sectionData, IEnumerable<ISetting> settings)
        {
            foreach (var setting in settings)
                SaveToDb(sectionData, setting);
        }

        protected virtual void SaveToDb(IDictionary<string, dynamic> sectionData, ISetting setting)
        {
            var stored = MemoryTable.GetOrAdd(BuildCacheKey(sectionData), _ => new Dictionary<string, ISetting>(StringComparer.OrdinalIgnoreCase));
            lock (stored)
                stored[setting.Name] = setting;
        }

        private static void Copy(ISetting from, ISetting to)
        {
            if (ReferenceEquals(from, to))
                return;
            to.Name = from.Name;
            to.ValueObj = from.ValueObj;
            to.CanOverride = from.CanOverride;
            to.Inherit = from.Inherit;
            to.LastModified = from.LastModified;
            to.LastModifiedBy = from.LastModifiedBy;
        }
    }
}
