/*
 * Media type formatter that reads and writes application/json with Json.NET for any type, using
 * the settings passed in. Pie chart widgets take a separate path where the JSON text is edited so
 * that function values come out as bare JavaScript instead of strings.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.IO;
using Solvalix.Foundation.Commons.Extensions;


namespace Solvalix.Gemini.Infrastructure.Api
{
    public class JsonNetFormatter  : MediaTypeFormatter
    {
         protected JsonSerializerSettings _jsonSerializerSettings;

        public JsonNetFormatter(JsonSerializerSettings jsonSerializerSettings)
        {
            // Null settings fall back to Json.NET defaults, so the serializers below never get
            // null.
            _jsonSerializerSettings = jsonSerializerSettings ?? new JsonSerializerSettings();
            // Add the supported media type.
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/json"));
            // A query string of format=json selects this formatter even without a matching Accept
            // header.
            MediaTypeMappings.Add(new QueryStringMapping("format", "json", "application/json"));
        }

        public override bool CanReadType(Type type)
        {
            return true;
        }

        public override bool CanWriteType(Type type)
        {
            return true;
        }

        public override Task<object> ReadFromStreamAsync(Type type, Stream readStream, HttpContent content, IFormatterLogger formatterLogger)
        {
            var serializer = JsonSerializer.Create(_jsonSerializerSettings);

            return Task.Factory.StartNew(() =>
            {
                using (var sr = new StreamReader(readStream))
                using (var jsonTextReader = new JsonTextReader(sr))
                    return serializer.Deserialize(jsonTextReader, type);
            });
        }

        public override Task WriteToStreamAsync(Type type, object value, Stream writeStream, HttpContent content, TransportContext transportContext)
        {
            var serializer = JsonSerializer.Create(_jsonSerializerSettings);

            return Task.Factory.StartNew(() =>
            {
                // This path uses the ToJson extension, not _jsonSerializerSettings. Each pass
                // blanks the quote before "function() and the next quote followed by } from 10
                // characters on, e.g. {"f":"function(){return 1;}"} becomes {"f":
                // function(){return 1;} }; the blanked quote stops the search finding that spot
                // again.
                if (value is Infrastructure.Helpers.WallboardHelper.PieChartWidget)
                {
                    string result = value.ToJson();
                    int pos = result.IndexOf("\"function()");

                    while (pos != -1)
                    {
                        int pos2 = result.IndexOf("\"}", pos+10);

                        char[] charArray = result.ToCharArray();
                        charArray[pos] = ' ';

                        if (pos2 != -1)
                            charArray[pos2] = ' ';

                        result = new string(charArray);

                        pos = result.IndexOf("\"function()");
                    }

                    // The writer is flushed but not disposed, since disposing would close
                    // writeStream.
                    var jsonTextWriter = new StreamWriter(writeStream);
                    jsonTextWriter.Write(result);
                    jsonTextWriter.Flush();
                }
                else
                {
                    // CloseOutput = false keeps writeStream open when the JSON writer is disposed.
                    using (var jsonTextWriter = new JsonTextWriter(new StreamWriter(writeStream)) { CloseOutput = false })
                    {
                        serializer.Serialize(jsonTextWriter, value);
                        jsonTextWriter.Flush();
                    }
                }
            });
        }

    }
}
