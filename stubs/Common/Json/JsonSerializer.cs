// Stand-in for the maker's JSON serializer (SelteRo.Common.Json.JsonSerializer) over Newtonsoft.Json.
using Newtonsoft.Json;

namespace SelteRo.Common.Json
{
    public class JsonSerializer
    {
        /// <summary>The object as JSON with every property (the only fields value callers give is "*").</summary>
        public string Serialize(object obj, string fields)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}
