// Stand-in for the maker's exception, tenancy and JSON extension types that src calls (PlantAnApp.Exceptions,
// PlantAnApp.Tenancy, PlantAnApp.Lib.Helpers.Json).
using System;
using Newtonsoft.Json;

namespace PlantAnApp.Exceptions
{
    /// <summary>A fault inside the library (not the caller's input).</summary>
    public class InternalException : Exception
    {
        public InternalException(string message) : base(message)
        {
        }
    }
}

namespace PlantAnApp.Tenancy.Models
{
    /// <summary>A tenant of the same app (a portal of the site).</summary>
    public interface ISameAppTenant
    {
    }
}

namespace PlantAnApp.Tenancy.Services
{
    public interface ISameAppTenantService
    {
        /// <summary>The host's own object behind the tenant (for DNN, its portal settings).</summary>
        object GetInternalTenantObject(PlantAnApp.Tenancy.Models.ISameAppTenant tenant);
    }
}

namespace PlantAnApp.Lib.Helpers.Json
{
    public static class JsonExtensions
    {
        public static string SerializeObject(this object value) => JsonConvert.SerializeObject(value);

        public static T DeserializeObject<T>(this string json) => JsonConvert.DeserializeObject<T>(json);

        /// <summary>The lenient reader: values typed object become plain dictionaries and lists.</summary>
        public static T Deserialize<T>(this string json) => SelteRo.Common.JsonUtil.DeserializeObject<T>(json);
    }
}
