/*
 * Lets a client send DELETE, HEAD or PUT as a POST carrying an X-HTTP-Method-Override header,
 * rewriting the request method before later handlers and routing see it.
 */
using Solvalix.Gemini.Infrastructure.Api;
using System;
using System.Linq;
using System.Web;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Solvalix.Gemini.Infrastructure.Api
{
    public class MethodOverrideHandler : DelegatingHandler
    {
        const string Header = "X-HTTP-Method-Override";
        readonly string[] _methods = { "DELETE", "HEAD", "PUT" };

        protected override Task<HttpResponseMessage> SendAsync(
                    HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.Method == HttpMethod.Post && request.Headers.Contains(Header))
            {
                var method = request.Headers.GetValues(Header).FirstOrDefault();
                // Only the first header value is used, matched case-insensitively; any other
                // value, such as PATCH, leaves the request a POST.
                if (_methods.Contains(method, StringComparer.InvariantCultureIgnoreCase))
                {
                    request.Method = new HttpMethod(method);
                }
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
