/*
 * Converts NameValueCollection and derived types to and from a JSON object keyed by name, storing
 * the null key under "#null". When reading, a scalar sets the key and an array adds each of its
 * elements. Any value that is not a scalar or an array of scalars raises an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace SelteRo.Common2.Serialization.Json
{
    public class NameValueCollectionConverter : JsonConverter
    {
        public override bool CanWrite => true;
        public override bool CanRead => true;
        public override bool CanConvert(Type objectType)
        {
            return typeof(NameValueCollection).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole JSON object is read up front; a JSON null yields a null dictionary and
            // therefore a null result.
            Dictionary<string, JToken> tokens = serializer.Deserialize<Dictionary<string, JToken>>(reader);
            if (tokens == null) return null;

            // Activator.CreateInstance needs a public parameterless constructor on the requested
            // collection type.
            NameValueCollection collection = Activator.CreateInstance(objectType) as NameValueCollection;

            foreach (KeyValuePair<string, JToken> kvp in tokens)
            {
                // Every element is added, so a key keeps all its values in order. An empty array
                // adds nothing, so the key is absent after reading.
                if (kvp.Value is JArray array)
                {
                    foreach (JToken jToken in array)
                    {
                        if (jToken is JValue jValue)
                        {
                            // "#null" is turned back into the null key that the writer renamed.
                            if (kvp.Key == "#null")
                            {
                                collection.Add(null, jValue.ToString());
                            }
                            else
                            {
                                collection.Add(kvp.Key, jValue.ToString());
                            }
                        }
                        else
                        {
                            // The offending token is HTML-encoded before it goes into the message.
                            throw new Exception(String.Format("Invalid value in JSON at '{0}' when deserializing a NameValueCollection object. (JsonTokenType: {1}, Value: {2})", jToken.Path, jToken.Type, HttpUtility.HtmlEncode(jToken)));
                        }
                    }
                }
                else if (kvp.Value is JValue jValue)
                {
                    // The indexer replaces rather than appends. A JSON null gives an empty string
                    // here, so a key written with no values comes back holding one empty value.
                    collection[kvp.Key == "#null" ? null : kvp.Key] = jValue.ToString();
                }
                else
                {
                    throw new Exception(String.Format("Invalid value in JSON at '{0}' when deserializing a NameValueCollection object. (JsonTokenType: {1}, Value: {2})", kvp.Value.Path, kvp.Value.Type, HttpUtility.HtmlEncode(kvp.Value)));
                }
            }

            return collection;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that is not a NameValueCollection writes nothing at all, not even null.
            if (!(value is NameValueCollection nvc)) return;

            // A key with exactly one value is written as a plain string, a key with several
            // values as an array and a key with no value as null. A real key named "#null" would collide with the null key and
            // make ToDictionary throw.
            JToken t = JToken.FromObject(nvc.AllKeys.Select(key => new { key = key ?? "#null", value = nvc.GetValues(key) }).ToDictionary(x => x.key, x => { if (x.value?.Length == 1) return (object)x.value.First(); return x.value; }), serializer);
            t.WriteTo(writer);
        }
    }
}
