/*
 * Builds an application/x-www-form-urlencoded request body from name/value pairs, joining each
 * escaped name and value with '=' and the pairs with '&', then storing the text as bytes. Names
 * and values longer than maxEncodeChunkLength characters are escaped in slices rather than in one
 * call, so the whole value is still encoded.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace SelteRo.Common2.Services.Threading 
{
    public class UnrestrictedFormUrlEncodedContent: ByteArrayContent
    {
        static readonly Encoding DefaultHttpEncoding = Encoding.GetEncoding(28591);
        private const int maxEncodeChunkLength = 65519;

        public UnrestrictedFormUrlEncodedContent(IEnumerable<KeyValuePair<string, string>> nameValueCollection) : base(GetContentByteArray(nameValueCollection))
        {
            this.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
        }

        private static byte[] GetContentByteArray(IEnumerable<KeyValuePair<string, string>> nameValueCollection)
        {
            if (nameValueCollection == null) throw new ArgumentNullException("nameValueCollection");

            var builder = new StringBuilder();

            foreach (var keyValuePair in nameValueCollection)
            {
                // The separator goes before every pair except the first, so the pairs ("a
                // b","x&y") and ("c",null) give "a+b=x%26y&c=".
                if (builder.Length > 0)
                    builder.Append('&');

                Encode(builder, keyValuePair.Key);
                builder.Append('=');
                Encode(builder, keyValuePair.Value);
            }
            return DefaultHttpEncoding.GetBytes(builder.ToString());
        }

        private static void Encode(StringBuilder builder, string data)
        {
            // Null and short values are escaped in one call, and null becomes an empty string.
            if (data == null || data.Length <= maxEncodeChunkLength)
            {
                builder.Append(EncodeInternal(data));
                return;
            }

            for (int offset = 0, length; offset < data.Length; offset += length)
            {
                // Splitting cannot break an escape sequence, because escaping happens per slice
                // before appending; for 140000 chars the slices are 65519, 65519 and 8962. A slice
                // that would end between the two halves of a surrogate pair ends one char earlier.
                length = Math.Min(maxEncodeChunkLength, data.Length - offset);
                if (offset + length < data.Length && char.IsHighSurrogate(data[offset + length - 1]))
                    length--;
                builder.Append(EncodeInternal(data.Substring(offset, length)));
            }
        }

        private static string EncodeInternal(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }

            // Spaces are written as '+' in form style; a literal '+' in the data has already been
            // escaped to %2B, so the two stay distinct.
            return Uri.EscapeDataString(data)
                .Replace("%20", "+");
        }

    }
}
