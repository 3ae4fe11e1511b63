/*
 * Base for converters that choose which concrete T to build by looking at the JSON first. ReadJson
 * loads the whole object, asks the subclass's Create for an instance, then lets the serializer
 * populate it. Writing is not supported, and CanWrite false keeps Json.NET from calling WriteJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SelteRo.Common2.Serialization.Json
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jObject);

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null yields null without calling Create.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            // Load JObject from stream
            JObject jObject = JObject.Load(reader);

            // Create target object based on JObject
            T target = Create(objectType, jObject);

            // A null from Create is turned into an exception rather than returned.
            if (target == null)
            {
                throw new JsonSerializationException("No object created.");
            }

            // Populate the object properties
            serializer.Populate(jObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
