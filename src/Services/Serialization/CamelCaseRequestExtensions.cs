/*
 * Extension methods that build Web API responses from a request. They cover JSON bodies written by
 * CamelCaseJsonFormatter or JsonFormatter with a chosen status code, model-state errors as
 * camel-cased HttpError bodies, and 302 redirects. The overloads without a status code default to
 * 200 OK, and each JSON call creates a new formatter.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SelteRo.Common2.Services.Serialization.MediaTypeFormatters;

namespace SelteRo.Common2.Services.Serialization
{
    public static class CamelCaseRequestExtensions
    {
        public static HttpResponseMessage CreateCamelCaseResponse<T>(this HttpRequestMessage request, T value)
        {
            return CreateCamelCaseResponse(request, HttpStatusCode.OK, value);
        }

        public static HttpResponseMessage CreateCamelCaseResponse<T>(this HttpRequestMessage request, HttpStatusCode statusCode, T value)
        {
            // Passing the formatter fixes the body's format regardless of what the request's
            // Accept header asks for.
            return request.CreateResponse<T>(statusCode, value, new CamelCaseJsonFormatter());
        }

        public static HttpResponseMessage CreateCamelCaseErrorResponse(this HttpRequestMessage request, HttpStatusCode statusCode, System.Web.Http.ModelBinding.ModelStateDictionary modelState)
        {
            // Whether exception and model-state details appear in the error follows the request's
            // error-detail policy.
            var error = new HttpError(modelState, request.ShouldIncludeErrorDetail());
            return request.CreateResponse<HttpError>(statusCode, error, new CamelCaseJsonFormatter());
        }

        public static HttpResponseMessage CreateJsonResponse<T>(this HttpRequestMessage request, T value)
        {
            return CreateJsonResponse(request, HttpStatusCode.OK, value);
        }

        public static HttpResponseMessage CreateJsonResponse<T>(this HttpRequestMessage request, HttpStatusCode statusCode, T value)
        {
            return request.CreateResponse<T>(statusCode, value, new JsonFormatter());
        }

        public static HttpResponseMessage CreateRedirectResponse(this HttpRequestMessage request, string url)
        {
            // new Uri(string) accepts only absolute URLs, so a relative string throws
            // UriFormatException before any response exists.
            return CreateRedirectResponse(request, new System.Uri(url));
        }

        public static HttpResponseMessage CreateRedirectResponse(this HttpRequestMessage request, System.Uri url)
        {
            var response = new HttpResponseMessage(HttpStatusCode.Redirect);
            // If setting the headers throws, the response is disposed before rethrowing, since the
            // caller never receives it.
            try
            {
                response.Headers.Location = url;
                response.RequestMessage = request;
                return response;
            }
            catch
            {
                response.Dispose();
                throw;
            }
        }
    }
}
