/*
 * Write-only Web API formatter that serializes any object as UTF-8 JSON using the given serializer
 * settings unchanged. Property names therefore follow those settings rather than being forced to
 * camel case. Writing happens synchronously into the response stream, and an already completed
 * task is returned.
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
    public class JsonFormatter: MediaTypeFormatter
    {
        private readonly JsonSerializerSettings settings;
        private readonly UTF8Encoding encoding;
        
        public JsonFormatter(JsonSerializerSettings settings = null)
        {
            // Without settings, Json.NET defaults apply and names come out as declared, so
            // FirstName stays FirstName.
            this.settings = settings ?? new JsonSerializerSettings();
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));

            // No byte-order mark is written, and characters that cannot be encoded throw instead
            // of being replaced.
            encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);
        }
        
        public override bool CanReadType(Type type)
        {
            return false;
        }

        public override bool CanWriteType(Type type)
        {
            return true;
        }
        
        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            var serializer = JsonSerializer.Create(this.settings);
            var jsonTextWriter = new JsonTextWriter(new StreamWriter(writeStream, this.encoding));
            // The response stream stays open after the writer is disposed, and the flush below
            // pushes the buffered text into it.
            jsonTextWriter.CloseOutput = false;
            using (jsonTextWriter)
            {
                serializer.Serialize(jsonTextWriter, value);
                jsonTextWriter.Flush();
            }
            
            return Task.CompletedTask;
        }

    }
}
