/*
 * Compresses an action's response by wrapping Response.Filter in a gzip or deflate stream chosen
 * from the request's Accept-Encoding header.
 */
using System;
using System.IO.Compression;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// Compresses the action's response with gzip, or deflate, when the browser accepts it. gzip
    /// is taken when both are accepted.
    /// </summary>
    public class CompressFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            HttpRequestBase request = filterContext.HttpContext.Request;
            string acceptEncoding = request.Headers["Accept-Encoding"];

            // With no Accept-Encoding header the response stays uncompressed.
            if (string.IsNullOrEmpty(acceptEncoding))
            {
                return;
            }

            // Lower-casing makes the substring checks below ignore case.
            acceptEncoding = acceptEncoding.ToLowerInvariant();
            HttpResponseBase response = filterContext.HttpContext.Response;

            // gzip is tested first, so "gzip, deflate" gives gzip.
            if (acceptEncoding.Contains("gzip"))
            {
                response.AppendHeader("Content-Encoding", "gzip");
                // Header and filter are set together so the browser decodes exactly what the
                // wrapping stream writes.
                response.Filter = new GZipStream(response.Filter, CompressionMode.Compress);
            }
            else if (acceptEncoding.Contains("deflate"))
            {
                response.AppendHeader("Content-Encoding", "deflate");
                response.Filter = new DeflateStream(response.Filter, CompressionMode.Compress);
            }
        }
    }
}
