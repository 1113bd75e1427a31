// Stand-in for ELMAH (Error Logging Modules and Handlers; not served for ASP.NET on .NET Framework
// by any package registry), written for this code base. Errors raised through ErrorSignal are kept
// in memory, newest first and at most 500 of them, as ELMAH's in-memory log does; the handler that
// ErrorLogPageFactory hands out (registered for errors.axd in Web.config) shows them as one HTML
// page. Nothing is mailed, filtered or written to disk.

namespace Elmah
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// One logged error with what was known of its request.
    /// </summary>
    public class Error
    {
        public Error(Exception e, HttpContext context)
        {
            var baseException = e.GetBaseException();

            Time = DateTime.Now;
            Type = baseException.GetType().FullName;
            Message = baseException.Message;
            Detail = e.ToString();
            HostName = Environment.MachineName;

            var httpException = e as HttpException;
            StatusCode = httpException != null ? httpException.GetHttpCode() : 500;

            if (context != null)
            {
                try
                {
                    Url = context.Request.RawUrl;
                }
                catch (HttpException)
                {
                }

                User = context.User != null && context.User.Identity != null ? context.User.Identity.Name : string.Empty;
            }
        }

        public DateTime Time { get; private set; }

        public string Type { get; private set; }

        public string Message { get; private set; }

        public string Detail { get; private set; }

        public string HostName { get; private set; }

        public int StatusCode { get; private set; }

        public string Url { get; private set; }

        public string User { get; private set; }
    }

    /// <summary>
    /// The application's in-memory error log.
    /// </summary>
    public static class ErrorLog
    {
        private const int Capacity = 500;

        private static readonly LinkedList<Error> Errors = new LinkedList<Error>();

        public static void Log(Error error)
        {
            lock (Errors)
            {
                Errors.AddFirst(error);

                if (Errors.Count > Capacity)
                {
                    Errors.RemoveLast();
                }
            }
        }

        /// <summary>
        /// The logged errors, newest first.
        /// </summary>
        public static IList<Error> GetErrors()
        {
            lock (Errors)
            {
                return Errors.ToList();
            }
        }
    }

    public sealed class ErrorSignal
    {
        private static readonly ErrorSignal Signal = new ErrorSignal();

        public static ErrorSignal FromCurrentContext()
        {
            return Signal;
        }

        public void Raise(Exception e)
        {
            Raise(e, HttpContext.Current);
        }

        public void Raise(Exception e, HttpContext context)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            ErrorLog.Log(new Error(e, context));
        }
    }

    /// <summary>
    /// Hands out the page that lists the logged errors.
    /// </summary>
    public class ErrorLogPageFactory : IHttpHandlerFactory
    {
        public virtual IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            return new ErrorLogPage();
        }

        public virtual void ReleaseHandler(IHttpHandler handler)
        {
        }
    }

    internal sealed class ErrorLogPage : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            var response = context.Response;
            var errors = ErrorLog.GetErrors();

            response.ContentType = "text/html";
            response.Cache.SetCacheability(HttpCacheability.NoCache);

            response.Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Error log</title></head><body>");
            response.Write(string.Format(CultureInfo.InvariantCulture, "<h1>Error log for {0}</h1><p>{1} error(s), newest first.</p>", HttpUtility.HtmlEncode(HttpRuntime.AppDomainAppVirtualPath), errors.Count));
            response.Write("<table border=\"1\" cellspacing=\"0\" cellpadding=\"4\"><tr><th>Time</th><th>Host</th><th>Code</th><th>Type</th><th>Error</th><th>User</th><th>URL</th></tr>");

            foreach (var error in errors)
            {
                response.Write(string.Format(
                    CultureInfo.InvariantCulture,
                    "<tr><td>{0:yyyy-MM-dd HH:mm:ss}</td><td>{1}</td><td>{2}</td><td>{3}</td><td title=\"{4}\">{5}</td><td>{6}</td><td>{7}</td></tr>",
                    error.Time,
                    HttpUtility.HtmlEncode(error.HostName),
                    error.StatusCode,
                    HttpUtility.HtmlEncode(error.Type),
                    HttpUtility.HtmlAttributeEncode(error.Detail),
                    HttpUtility.HtmlEncode(error.Message),
                    HttpUtility.HtmlEncode(error.User),
                    HttpUtility.HtmlEncode(error.Url)));
            }

            response.Write("</table></body></html>");
        }
    }
}
