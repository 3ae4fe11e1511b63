/*
 * Wraps JSON serialization and Web API response building behind IJsonService. Deserialization
 * either goes to JsonUtil or runs Json.NET with settings built from the given options, while
 * serialization always runs Json.NET with settings from SerializationOptions. All response helpers
 * funnel into CreateResponse, which serializes the payload and attaches it as UTF-8 JSON content.
 * The message-based helpers wrap their text in an object with a single Message property.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using SelteRo.Common2.Serialization;
using SelteRo.Common;

namespace SelteRo.Common2.Services.Serialization
{
    public class JsonService : IJsonService
    {
        public T DeserializeObject<T>(string json)
        {
            return JsonUtil.DeserializeObject<T>(json);
        }

        public T DeserializeObject<T>(string json, Common2.Serialization.DeserializationOptions options)
        {
            // A null options argument falls back to default DeserializationOptions, so callers may
            // pass null.
            options = options ?? new Common2.Serialization.DeserializationOptions();
            return JsonConvert.DeserializeObject<T>(json, options.ToJsonJsonSerializerSettings());
        }

        public void DeserializeIntoObject<T>(string json, T obj)
        {
            JsonUtil.DeserializeIntoObject(json, obj);
        }

        public string SerializeObject(object obj, SerializationOptions options = null)
        {
            options = options ?? new SerializationOptions();
            return JsonConvert.SerializeObject(obj, options.ToJsonJsonSerializerSettings());
        }
        
        /// <summary>
        /// The response is created from the request so it belongs to that request. Its content is
        /// then replaced with the serialized payload labelled application/json, and the status code
        /// is used exactly as given.
        /// </summary>
        public HttpResponseMessage CreateResponse(HttpRequestMessage request, HttpStatusCode statusCode, object obj, SerializationOptions options = null)
        {
            var response = request.CreateResponse(statusCode);
            options = options ?? new SerializationOptions();
            // This goes through SerializeObject, so the same default settings apply when options
            // is null.
            response.Content = new StringContent(this.SerializeObject(obj, options), Encoding.UTF8, "application/json");
            return response;
        }

        public HttpResponseMessage CreateSuccessResponse(HttpRequestMessage request, object obj, SerializationOptions options = null)
        {
            return CreateResponse(request, HttpStatusCode.OK, obj, options);
        }

        public HttpResponseMessage CreateBadRequestResponse(HttpRequestMessage request, object obj, SerializationOptions options = null)
        {
            return CreateResponse(request, HttpStatusCode.BadRequest, obj, options);
        }

        /// <summary>
        /// Example: message "Bad id" gives status 400 with a body holding an object whose Message
        /// property is "Bad id". The property name is written as the default SerializationOptions
        /// settings produce it.
        /// </summary>
        public HttpResponseMessage CreateBadRequestResponse(HttpRequestMessage request, string message)
        {
            return CreateResponse(request, HttpStatusCode.BadRequest, new
            {
                Message = message
            });
        }

        public HttpResponseMessage CreateNotFoundResponse(HttpRequestMessage request, string message)
        {
            return CreateResponse(request, HttpStatusCode.NotFound, new
            {
                Message = message
            });
        }

        public HttpResponseMessage CreateForbiddenResponse(HttpRequestMessage request, string message)
        {
            return CreateResponse(request, HttpStatusCode.Forbidden, new
            {
                Message = message
            });
        }

        public HttpResponseMessage CreateServerErrorResponse(HttpRequestMessage request, string message)
        {
            return CreateResponse(request, HttpStatusCode.InternalServerError, new
            {
                Message = message
            });
        }
    }
}
