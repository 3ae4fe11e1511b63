/*
 * JSON serialization and deserialization with optional options objects, plus helpers that build an
 * HttpResponseMessage for a request. The helpers cover success, bad request, not found, forbidden,
 * server error or any given status.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;

namespace SelteRo.Common2.Services.Serialization
{
    public interface IJsonService
    {
        #region Serialization
        string SerializeObject(object obj, Common2.Serialization.SerializationOptions options = null);
        #endregion

        #region Deserialization
        T DeserializeObject<T>(string json);
        T DeserializeObject<T>(string json, Common2.Serialization.DeserializationOptions options);
        /// <summary>
        /// Fills an existing object passed in rather than returning a new one.
        /// </summary>
        void DeserializeIntoObject<T>(string json, T obj);
        #endregion

        #region Http responses
        HttpResponseMessage CreateSuccessResponse(HttpRequestMessage request, object obj, Common2.Serialization.SerializationOptions options = null);
        /// <summary>
        /// Bad request accepts either an object to serialize or a plain message; the other error
        /// helpers take only a message.
        /// </summary>
        HttpResponseMessage CreateBadRequestResponse(HttpRequestMessage request, object obj, Common2.Serialization.SerializationOptions options = null);
        HttpResponseMessage CreateBadRequestResponse(HttpRequestMessage request, string message);
        HttpResponseMessage CreateNotFoundResponse(HttpRequestMessage request, string message);
        HttpResponseMessage CreateForbiddenResponse(HttpRequestMessage request, string message);
        HttpResponseMessage CreateServerErrorResponse(HttpRequestMessage request, string message);
        /// <summary>
        /// The general form, for statuses that have no dedicated helper.
        /// </summary>
        HttpResponseMessage CreateResponse(HttpRequestMessage request, HttpStatusCode statusCode, object obj, Common2.Serialization.SerializationOptions options = null);
        #endregion
    }
}
