/*
 * Serves JSON, or JSONP when a request passes a usable callback name. The instance registered with
 * Web API holds no callback, so it writes plain JSON like its base formatter. For each request,
 * GetPerRequestFormatterInstance reads the query and, when the name is valid, returns a new
 * instance that carries it. That instance sets a JavaScript content type and wraps the serialized
 * body in the call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Api
{
    /// <summary>
    /// The Web API's JSON formatter, which also answers JSONP: when the request names a function
    /// in its "callback" query parameter, the JSON is written as a call of that function with the
    /// text/javascript media type.
    /// </summary>
    public class JsonpFormatter : JsonMediaTypeFormatter
    {
        private const string CallbackParameter = "callback";

        private static readonly MediaTypeHeaderValue JavaScriptMediaType = new MediaTypeHeaderValue("text/javascript");

        /// <summary>
        /// Null on the registered instance and set only on per-request copies, so one request's
        /// callback never reaches another.
        /// </summary>
        private readonly string _callback;

        public JsonpFormatter(JsonSerializerSettings serializerSettings)
            : this(serializerSettings, null)
        {
        }

        private JsonpFormatter(JsonSerializerSettings serializerSettings, string callback)
        {
            SerializerSettings = serializerSettings;
            _callback = callback;
            // Added on every instance, so per-request copies also accept requests that negotiate a
            // JavaScript media type.
            SupportedMediaTypes.Add(JavaScriptMediaType);
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/javascript"));
        }

        public override MediaTypeFormatter GetPerRequestFormatterInstance(Type type, HttpRequestMessage request, MediaTypeHeaderValue mediaType)
        {
            string callback = null;

            foreach (var pair in request.GetQueryNameValuePairs())
            {
                // The key is matched case-insensitively, and when it appears more than once the
                // last value wins.
                if (string.Equals(pair.Key, CallbackParameter, StringComparison.OrdinalIgnoreCase))
                {
                    callback = pair.Value;
                }
            }

            // Only a plain function name is written back, so the query cannot inject script.
            if (string.IsNullOrWhiteSpace(callback) || !Regex.IsMatch(callback, @"^[A-Za-z_$][A-Za-z0-9_$.]*$"))
            {
                // Invalid names fall back to plain JSON: "cb.done" passes the pattern, while
                // "alert(1)" fails at the parenthesis.
                return base.GetPerRequestFormatterInstance(type, request, mediaType);
            }

            return new JsonpFormatter(SerializerSettings, callback);
        }

        public override void SetDefaultContentHeaders(Type type, HttpContentHeaders headers, MediaTypeHeaderValue mediaType)
        {
            // While wrapping, the header is text/javascript whatever media type was negotiated.
            base.SetDefaultContentHeaders(type, headers, _callback == null ? mediaType : JavaScriptMediaType);
        }

        public override async Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            if (_callback == null)
            {
                await base.WriteToStreamAsync(type, value, writeStream, content, transportContext);
                return;
            }

            // For callback "cb" and the value {"a":1}, the stream receives cb({"a":1}); in UTF-8,
            // with the prefix written before the body.
            byte[] prefix = Encoding.UTF8.GetBytes(_callback + "(");
            await writeStream.WriteAsync(prefix, 0, prefix.Length);
            await base.WriteToStreamAsync(type, value, writeStream, content, transportContext);
            byte[] suffix = Encoding.UTF8.GetBytes(");");
            await writeStream.WriteAsync(suffix, 0, suffix.Length);
        }
    }
}
