/*
 * Adds UrlHelper extensions that identify the request's browser from Request.Browser, plus a
 * helper that reduces a referrer Uri to a local path and query.
 */
using System;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public static class UrlHelpers
    {
        public static int GetInternetExplorerVersion(this UrlHelper urlHelper)
        {
            int browserVersion = -1;
            var browser = urlHelper.RequestContext.HttpContext.Request.Browser;
            // The match on 'IE' is exact and case-sensitive; any other browser yields -1, which
            // IsIE relies on.
            if (browser.Browser == "IE")
            {
                browserVersion = browser.MajorVersion;
            }
            return browserVersion;
        }

        public static Boolean IsIE(this UrlHelper urlHelper)
        {
            return GetInternetExplorerVersion(urlHelper) != -1;

        }

        public static Boolean IsOpera(this UrlHelper urlHelper)
        {
            var browser = urlHelper.RequestContext.HttpContext.Request.Browser;
            // The third argument makes the comparison ignore case.
            return String.Compare(browser.Browser, "opera", true) == 0;

        }

        public static Boolean IsSafari(this UrlHelper urlHelper)
        {
            var browser = urlHelper.RequestContext.HttpContext.Request.Browser;
            return String.Compare(browser.Browser, "safari", true) == 0;

        }

        public static Boolean IsFireFox(this UrlHelper urlHelper)
        {
            var browser = urlHelper.RequestContext.HttpContext.Request.Browser;
            // A browser reported as Mozilla also counts as Firefox.
            return String.Compare(browser.Browser, "firefox", true) == 0 || String.Compare(browser.Browser, "mozilla", true) == 0;

        }

        public static string GetReferrer(UrlHelper urlHelper, Uri uri)
        {
            if (uri == null)
                return string.Empty;

            if (uri.AbsolutePath == null)
                return string.Empty;

            // Scheme and host are dropped, so path /a/b with query ?x=1 gives '/a/b?x=1'; a null
            // helper skips the local-URL check.
            string url = uri.AbsolutePath + uri.Query;

            if (urlHelper != null && !urlHelper.IsLocalUrl(url))
                return string.Empty;

            return url;
        }
    }

}
