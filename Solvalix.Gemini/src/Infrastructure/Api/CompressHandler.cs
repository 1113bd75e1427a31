/*
 * Wraps the response of every downstream handler: once the inner task completes, the body is
 * swapped for a CompressedContent when the request's first Accept-Encoding entry is gzip or
 * deflate, and otherwise the response passes through untouched.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Net.Http.Headers;

namespace Solvalix.Gemini.Infrastructure.Api
{
    public class CompressHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            return base.SendAsync(request, cancellationToken).ContinueWith(
                   (responseToCompleteTask) =>
                   {
                       // GetResult rethrows a fault or cancellation from the inner task directly
                       // instead of wrapping it in an AggregateException.
                       var response = responseToCompleteTask.GetAwaiter().GetResult();
                       if (response != null && response.Content != null && response.RequestMessage != null && response.RequestMessage.Headers != null &&
                           response.RequestMessage.Headers.AcceptEncoding != null && response.RequestMessage.Headers.AcceptEncoding.Count > 0)
                       {
                           // Only the first listed encoding counts: "deflate, gzip" picks deflate,
                           // while "br, gzip" leaves the body uncompressed.
                           string 
                               encodingType = response.RequestMessage.Headers.AcceptEncoding.First().Value;

                           if (string.Compare(encodingType, "gzip", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                               string.Compare(encodingType, "deflate", StringComparison.InvariantCultureIgnoreCase) == 0)
                               response.Content = new CompressedContent(response.Content, encodingType);
                       }
                       return response;
                   },
                   TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
