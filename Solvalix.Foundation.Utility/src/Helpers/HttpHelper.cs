using System;
using System.Web;

namespace Solvalix.Foundation.Utility.Helpers
{
    /// <summary>
    /// Addresses of the running site, taken from the current request.
    /// </summary>
    public static class HttpHelper
    {
        /// <summary>
        /// The site's root address with a trailing slash, e.g. "http://host:8080/gemini/". Outside a
        /// request (a timer job) it is "http://localhost/".
        /// </summary>
        public static string GetWebsiteUrl()
        {
            var context = HttpContext.Current;

            if (context == null)
            {
                return "http://localhost/";
            }

            var request = context.Request;
            var root = request.Url.GetLeftPart(UriPartial.Authority) + (request.ApplicationPath ?? "/");

            return root.EndsWith("/", StringComparison.Ordinal) ? root : root + "/";
        }

        /// <summary>
        /// A path under the site's root: "dashboard" gives "http://host/gemini/dashboard".
        /// </summary>
        public static string GetWebsiteUrl(string path)
        {
            return GetWebsiteUrl() + (path ?? string.Empty).TrimStart('/');
        }
    }
}
