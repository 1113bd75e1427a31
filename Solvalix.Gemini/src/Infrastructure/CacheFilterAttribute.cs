/*
 * After an action runs, marks the response as publicly cacheable for Duration seconds by setting
 * Expires, max-age and revalidation directives.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CacheFilterAttribute : ActionFilterAttribute
    {
        public int Duration
        {
            get;
            set;
        }

        public CacheFilterAttribute()
        {
            this.Duration = 10; // default duration if none is specified.
        }

        public override void OnActionExecuted(ActionExecutedContext filterContext)
        {
            // A Duration of zero or less leaves the response's cache headers untouched.
            if (this.Duration <= 0) return;

            HttpCachePolicyBase cache = filterContext.HttpContext.Response.Cache;
            TimeSpan cacheDuration = TimeSpan.FromSeconds(this.Duration);

            cache.SetCacheability(HttpCacheability.Public);
            // Expires and max-age carry the same span: a Duration of 10 gives Expires ten seconds
            // from now and max-age 10.
            cache.SetExpires(DateTime.Now.Add(cacheDuration));
            cache.SetMaxAge(cacheDuration);
            cache.AppendCacheExtension("must-revalidate, proxy-revalidate");
        }
    }
}
