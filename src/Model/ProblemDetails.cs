/*
 * An RFC 7807 problem body with type, title, status, detail and instance, whose status is also
 * exposed as an HttpStatusCode.
 */
using System.Net;
using Newtonsoft.Json;

namespace SelteRo.Common2.Model
{
    /// <summary>
    /// Problem Details class according to spec at https://tools.ietf.org/html/rfc7807
    /// </summary>
    public class ProblemDetails
    {
        public string Type { get; set; }

        public string Title { get; set; }

        public int? Status { get; set; }

        /// <summary>
        /// A missing status maps to 500. A set status is cast without a range check, so 404 gives
        /// NotFound and 799 gives an unnamed enum value.
        /// </summary>
        public HttpStatusCode HttpStatus => Status.HasValue ? (HttpStatusCode) Status.Value : HttpStatusCode.InternalServerError;

        public string Detail { get; set; }

        public string Instance { get; set; }
    }
}
