using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Solvalix.Gemini.Infrastructure.Api
{
    /// <summary>
    /// Wraps a Web API response body and writes it gzip or deflate compressed, with the matching
    /// Content-Encoding header. The original content headers are kept.
    /// </summary>
    public class CompressedContent : HttpContent
    {
        private readonly HttpContent _originalContent;
        private readonly string _encodingType;

        public CompressedContent(HttpContent content, string encodingType)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            _originalContent = content;
            _encodingType = encodingType.ToLowerInvariant();

            // The length changes with compression, so it is not copied.
            foreach (var header in _originalContent.Headers)
            {
                if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase))
                {
                    Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            Headers.ContentEncoding.Add(_encodingType);
        }

        protected override bool TryComputeLength(out long length)
        {
            // The compressed length is known only once written.
            length = -1;
            return false;
        }

        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            Stream compressedStream = _encodingType == "gzip"
                ? (Stream)new GZipStream(stream, CompressionMode.Compress, true)
                : new DeflateStream(stream, CompressionMode.Compress, true);

            return _originalContent.CopyToAsync(compressedStream).ContinueWith(t =>
            {
                compressedStream.Dispose();
                // Surfaces a failure of the copy to the caller.
                t.Wait();
            });
        }
    }
}
