/*
 * A write-only converter that serializes a value with a default contract resolver, so property
 * names keep their declared case even when the serializer is set to change them; reading throws.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SelteRo.Common2.Serialization.Json
{
    public class PreservePropertyNamesCaseConverter : JsonConverter
    {
        public override bool CanRead => false;
        public override bool CanConvert(Type objectType)
        {
            // Claims every type, so it converts whatever member or type it is attached to.
            return true;
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            IContractResolver originalResolver = serializer.ContractResolver;
            try
            {
                // Swaps the resolver on the shared serializer because the nested Serialize call
                // reads it from there.
                serializer.ContractResolver = new DefaultContractResolver();
                serializer.Serialize(writer, value);
            }
            finally
            {
                // Restored in finally so an exception in the nested call cannot leave the caller's
                // serializer with the default resolver.
                serializer.ContractResolver = originalResolver;
            }
        }
    }
}
