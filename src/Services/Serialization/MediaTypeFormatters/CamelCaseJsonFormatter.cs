/*
 * Write-only Web API formatter that serializes any object as UTF-8 JSON with camel-cased property
 * names; for example, FirstName becomes firstName. The constructor fixes the media type, encoding
 * and contract resolver. Each write builds a serializer from those settings and writes straight
 * into the response stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SelteRo.Common2.Services.Serialization.MediaTypeFormatters
{
    public class CamelCaseJsonFormatter: MediaTypeFormatter
    {
        private readonly JsonSerializerSettings settings;
        private readonly UTF8Encoding encoding;

        public CamelCaseJsonFormatter(JsonSerializerSettings settings = null)
        {
            this.settings = settings ?? new JsonSerializerSettings();
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));

            encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

            // Any other resolver in the supplied settings is replaced, and because the settings
            // object is kept rather than copied, the caller's instance changes too.
            if (!(this.settings.ContractResolver is CamelCasePropertyNamesContractResolver))
            {
                this.settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            }
        }

        public override bool CanReadType(Type type)
        {
            // Reading is refused, so this formatter never binds request bodies.
            return false;
        }

        public override bool CanWriteType(Type type)
        {
            return true;
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            var serializer = JsonSerializer.Create(this.settings);

            var jsonTextWriter = new JsonTextWriter(new StreamWriter(writeStream, encoding));
            // Disposing the writer must not close the response stream, which Web API still owns.
            jsonTextWriter.CloseOutput = false;
            using (jsonTextWriter)
            {
                serializer.Serialize(jsonTextWriter, value);
                // Flushing makes sure the text buffered in the StreamWriter reaches the stream,
                // which is left open.
                jsonTextWriter.Flush();
            }
            
            return Task.CompletedTask;
        }
    }
}
