// Stand-in for the maker's SelteRo.Common.SettingsDictionary: a case-insensitive string-to-object map.
using System;
using System.Collections.Generic;

namespace SelteRo.Common
{
    public class SettingsDictionary : Dictionary<string, object>
    {
        public SettingsDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            if (!TryGetValue(key, out var value) || value == null)
                return defaultValue;
            if (value is T typed)
                return typed;
            try
            {
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return target.IsEnum ? (T)Enum.Parse(target, value.ToString(), true) : (T)Convert.ChangeType(value, target);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
