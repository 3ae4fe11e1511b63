/*
 * Converts a System.Web HttpCookie into a System.Net Cookie, copying name, value, path, expiry and
 * the HttpOnly and Secure flags, and stamping the domain the caller supplies.
 */
using System;
using System.Dynamic;
using System.Net;
using System.Web;

namespace SelteRo.Common2.Services.Asp
{
    public static class HttpCookieExtensions
    {
        public static Cookie Convert2NetCookie(this HttpCookie cookie, string domain)
        {
            // The domain must be non-blank because the new cookie takes its domain from this
            // argument, not from the source cookie.
            if (string.IsNullOrWhiteSpace(domain))
            {
                throw new ArgumentException("Invalid domain.", nameof(domain));
            }

            return new Cookie
            {
                Domain = domain,
                Expires = cookie.Expires,
                HttpOnly = cookie.HttpOnly,
                Name = cookie.Name,
                Path = cookie.Path,
                Secure = cookie.Secure,
                Value = cookie.Value
            };
        }
    }
}
