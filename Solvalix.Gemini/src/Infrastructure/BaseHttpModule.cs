using Solvalix.Foundation.Commons.Core;
using System.Web;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Base class for modules that provides access to the most common HTTP events
    /// </summary>
    public abstract class BaseHttpModule : DisposableResource, IHttpModule
    {
        /// <summary>
        /// Initializes the module and prepares it to handle requests.
        /// </summary>
        /// <param name="context">An <see cref="HttpApplication"/> that provides access to the methods, properties, and events 
        /// common to all application objects within an ASP.NET application.
        /// </param>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += (sender, e) => OnBeginRequest(new HttpContextWrapper(((HttpApplication)sender).Context));
            context.Error += (sender, e) => OnError(new HttpContextWrapper(((HttpApplication)sender).Context));
            context.EndRequest += (sender, e) => OnEndRequest(new HttpContextWrapper(((HttpApplication)sender).Context));
        }

        /// <summary>
        /// Called when the initial HTTP request comes in and before it is forwarded to the appropriate HTTP handler.
        /// </summary>
        /// <param name="context">An <see cref="HttpContextBase"/> object.</param>
        public virtual void OnBeginRequest(HttpContextBase context)
        {
        }

        /// <summary>
        /// Called when an unhandled error occurs during the request.
        /// </summary>
        /// <param name="context">An <see cref="HttpContextBase"/> that provides access to the methods, properties, and events 
        /// common to a given HTTP request and response.
        /// </param>
        public virtual void OnError(HttpContextBase context)
        {
        }

        /// <summary>
        /// Called when the request ends.
        /// </summary>
        /// <param name="context">An <see cref="HttpContextBase"/> object.</param>
        public virtual void OnEndRequest(HttpContextBase context)
        {
        }
    }
}
