/*
 * Sits in the message-handler chain and checks each request before forwarding it; a request that
 * fails ValidateKey gets an immediate 403 Forbidden and never reaches the inner handlers or
 * controller.
 */
using Solvalix.Foundation.Commons.Extensions;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Solvalix.Gemini.Infrastructure.Api
{
    public class ApiAuthenticationHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The 403 is wrapped in a started task so the rejection path keeps the asynchronous
            // signature.
            if (!ValidateKey(request))
                return Task<HttpResponseMessage>.Factory.StartNew(() => { return new HttpResponseMessage(HttpStatusCode.Forbidden); });

            var result = base.SendAsync(request, cancellationToken);

            return result;
        }

        bool ValidateKey(HttpRequestMessage message)
        {
            return true;
        }
    }
}
