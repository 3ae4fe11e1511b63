// Stand-in for the maker's JSON helpers (SelteRo.Common.JsonUtil, DeserializationOptions, SelteRo.Common.Json.*) over Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SelteRo.Common.Json;

namespace SelteRo.Common
{
    public class DeserializationOptions
    {
        public bool CamelCase { get; set; }
        public bool ObjectToArray { get; set; }
        public bool ObjectToSettingsDictionary { get; set; }
        public IContractResolver ContractResolver { get; set; }
    }

    public static class JsonUtil
    {
        public static string SerializeObject(object obj, bool camelCase)
        {
            var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
            if (camelCase)
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return JsonConvert.SerializeObject(obj, settings);
        }

        public static T DeserializeObject<T>(string json)
        {
            return DeserializeObject<T>(json, new DeserializationOptions());
        }

        public static T DeserializeObject<T>(string json, DeserializationOptions options)
        {
            options = options ?? new DeserializationOptions();
            var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
            if (options.ContractResolver != null)
                settings.ContractResolver = options.ContractResolver;
            else if (options.CamelCase)
                settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            settings.Converters.Add(new ObjectConverter { Options = options });
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static void DeserializeIntoObject(string json, object target)
        {
            JsonConvert.PopulateObject(json, target, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }
    }
}

namespace SelteRo.Common.Json
{
    public enum eSerializationContext
    {
        Default,
        InternalUseOnly
    }

    /// <summary>Marks a member with the context it is serialized for.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class JsonSerializationContextAttribute : Attribute
    {
        public eSerializationContext SerializationContext { get; set; }
    }

    /// <summary>
    /// Reads values typed as object into plain .NET values: JSON objects become dictionaries
    /// (a SettingsDictionary when asked), arrays lists (or arrays when asked).
    /// </summary>
    public class ObjectConverter : JsonConverter
    {
        public DeserializationOptions Options { get; set; } = new DeserializationOptions();

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType) => objectType == typeof(object);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            return ToPlain(JToken.Load(reader));
        }

        private object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var props = ((JObject)token).Properties();
                    if (Options.ObjectToSettingsDictionary)
                    {
                        var settings = new SettingsDictionary();
                        foreach (var p in props) settings[p.Name] = ToPlain(p.Value);
                        return settings;
                    }
                    var dict = new Dictionary<string, object>();
                    foreach (var p in props) dict[p.Name] = ToPlain(p.Value);
                    return dict;
                case JTokenType.Array:
                    var items = token.Select(ToPlain).ToList();
                    return Options.ObjectToArray ? (object)items.ToArray() : items;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
