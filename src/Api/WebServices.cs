/*
 * Base for DNN web services whose [IoCService] properties are filled from the global container
 * when an instance is built, plus an anti-forgery check that, on failure, logs and writes a 401
 * JSON error directly to the HttpContext response. LocalizedApiModel is a small request model
 * carrying a language value.
 */
using SelteRo.Common.Services;
using SelteRo.Common2.IoC;
using SelteRo.Common2.Services.Security;
using DotNetNuke.Web.Api;
using System;
using System.Net;
using System.Net.Http;
using System.Web;

namespace SelteRo.Common2.Api
{
    using SelteRo.Common2.Services.Logging;
    using System.Web.Http;

    public abstract class InjectableWebServiceBase : WebServiceBase
    {
        [IoCService]
        protected IAntiForgeryService AntiForgeryService { get; set; }

        [IoCService]
        private ILogger logger { get; set; }

        public InjectableWebServiceBase()
        {
            // Runs before any derived constructor body, so AntiForgeryService and the logger are
            // already resolved there.
            GlobalContainer.HttpContextProvider.ResolveAllServices(this);
        }

        protected bool ValidateAntiForgeryToken(HttpContext httpContext)
        {
            // The default message holds HTML markup, but it is sent as an escaped JSON string
            // value, not rendered.
            return this.ValidateAntiForgeryToken(httpContext, "Request validation failed. See <a href=\"https://docs.example\">documentation</a> for more details.");
        }

        /// <summary>
        /// Item1 of the Validate result is the success flag and Item2 the reason. On failure this writes a
        /// 401 with a JSON body and returns false, and the caller must then stop processing.
        /// </summary>
        protected bool ValidateAntiForgeryToken(HttpContext httpContext, string errorMessage)
        {
            var validateTokenResult = this.AntiForgeryService.Validate();
            if(!validateTokenResult.Item1)
            {
                this.logger.Error("Request validation failed.", new UnauthorizedAccessException($"Anti forgery validation failed. {validateTokenResult.Item2}"));
                // TrySkipIisCustomErrors keeps IIS from replacing this body with its own error
                // page, and SuppressFormsAuthenticationRedirect stops forms authentication from
                // turning the 401 into a login redirect.
                httpContext.Response.TrySkipIisCustomErrors = true;
                httpContext.Response.SuppressFormsAuthenticationRedirect = true;
                httpContext.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                httpContext.Response.StatusDescription = "Unauthorized (Anti forgery validation failed)";

                // JsonConvert.ToString quotes and escapes the message, so a message a"b gives the
                // body {"error": "a\"b"}.
                httpContext.Response.Write("{\"error\": " + Newtonsoft.Json.JsonConvert.ToString(errorMessage) + "}");

                return false;
            }

            return true;
        }
    }

    public class LocalizedApiModel
    {
        public string language { get; set; }
    }
}
