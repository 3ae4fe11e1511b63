/*
 * Binds a Web API action parameter to the request body as it arrived, with no formatter involved.
 * The parameter's declared type picks the read: a string, a byte array or a stream. When the
 * request carries no content, the parameter is set to null.
 */
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Metadata;

namespace SelteRo.Common2.Api.WebApi
{
    /// <summary>
    /// Binds the raw request body, unparsed, to a string, byte[] or Stream parameter.
    /// </summary>
    public class NakedBodyParameterBinding : HttpParameterBinding
    {
        public NakedBodyParameterBinding(HttpParameterDescriptor descriptor)
            : base(descriptor)
        {
        }

        /// <summary>
        /// The read is awaited before SetValue, so the action only runs once the value is in place.
        /// A missing Content yields null, not an empty string or an empty array.
        /// </summary>
        public override async Task ExecuteBindingAsync(ModelMetadataProvider metadataProvider, HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            var content = actionContext.Request.Content;
            var type = Descriptor.ParameterType;

            // Other parameter types are left unbound.
            if (type == typeof(string))
                SetValue(actionContext, content == null ? null : await content.ReadAsStringAsync());
            else if (type == typeof(byte[]))
                SetValue(actionContext, content == null ? null : await content.ReadAsByteArrayAsync());
            else if (type == typeof(Stream))
                SetValue(actionContext, content == null ? null : await content.ReadAsStreamAsync());
        }
    }
}
