/*
 * Checks a request for anti-forgery by pairing the RequestVerificationToken header with the
 * anti-forgery cookie. The outcome is reported as a flag plus an error message.
 */
using System;
using System.Web.Helpers;
using System.Web.Http.Filters;
using SelteRo.Common2.Services.Asp;

namespace SelteRo.Common2.Services.Security
{
    public class WebFormsAntiForgeryService : IAntiForgeryService
    {
        private readonly IHttpContextService httpContext;

        public WebFormsAntiForgeryService(IHttpContextService httpContext)
        {
            this.httpContext = httpContext;
        }

        public Tuple<bool, string> Validate()
        {
            string token = httpContext.Request.Headers["RequestVerificationToken"];
            var cookieToken = httpContext.Request.Cookies[AntiForgeryConfig.CookieName];

            // A missing or blank header fails before any check, with a fixed message.
            if (string.IsNullOrWhiteSpace(token))
                return new Tuple<bool, string>(false, "RequestVerificationToken header not present.");
            try
            {
                // Any exception raised while validating, whether from a token mismatch or an
                // absent cookie, becomes a false result carrying the exception's message; success
                // returns a null message.
                AntiForgery.Validate(cookieToken.Value, token);
            }
            catch (Exception e)
            {
                return new Tuple<bool, string>(false, e.Message);
            }

            return new Tuple<bool, string>(true, null);

        }
    }
}
