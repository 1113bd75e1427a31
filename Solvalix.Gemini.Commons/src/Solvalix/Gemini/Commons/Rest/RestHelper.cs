/*
 * Turns an ASP.NET HttpContext into RequestDetails and serializes request data to XML.
 * GetRequestDetails normalizes the path info into lower-case segments and parses the raw query
 * string with FromQueryString. It then picks the response format, the verb (honoring a "verb"
 * header) and a header snapshot. ExceptionInfo, defined here too, flattens an exception and up to
 * two inner levels into strings for error payloads.
 */
namespace SolvaLix.Gemini.Commons.Rest
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Web;
    using System.Xml;
    using System.Xml.Serialization;


    public class RestHelper
    {
        public static RequestDetails GetRequestDetails(HttpContext context)
        {
            var details = new RequestDetails() {Context = context};
            details.PathInfo = context.Request.PathInfo;
            var info = context.Request.PathInfo;
            // Trims one leading and one trailing slash. For example, "/Projects/12/" becomes
            // "Projects/12" with Parameters ["projects", "12"], and PathInfo keeps its case.
            if (info.StartsWith("/"))
            {
                details.PathInfo = info.Substring(1);
            }
            if (details.PathInfo.EndsWith("/"))
            {
                details.PathInfo = details.PathInfo.Substring(0, details.PathInfo.Length - 1);
            }
            // Only an empty original path becomes "empty". A lone "/" trims to "" and yields
            // Parameters holding one empty string.
            if (string.IsNullOrEmpty(info))
            {
                details.PathInfo = "empty";
            }
            details.Parameters = new List<string>(details.PathInfo.ToLower().Split('/'));
            details.QueryString = context.Request.QueryString.ToString();
            // Parses the raw encoded query string itself rather than using the request's own
            // collection, decoding values on the way.
            details.QueryStringCollection = FromQueryString(details.QueryString, true);
            details.ResponseType = GetResponseType(context, details.QueryString);
            details.RequestType = GetRequestType(context);
            details.Header = GetHttpHeader(context.Request);
            return details;
        }

        /// <summary>
        /// JSON is chosen if the query contains "format=json" anywhere, ignoring case, or the
        /// content type contains application/json, or an Accept entry matches. Any other request
        /// gets XML.
        /// </summary>
        public static RestConstants.ResponseType GetResponseType(HttpContext context, string query)
        {
            if (query.ToLower().Contains("format=json"))
                return RestConstants.ResponseType.Json;
            if (context.Request.ContentType != null && context.Request.ContentType.ToLower().Contains("application/json"))
                return RestConstants.ResponseType.Json;
            if (context.Request.AcceptTypes != null && HasHeaderItem(context.Request.AcceptTypes, "application/json"))
                return RestConstants.ResponseType.Json;

            return RestConstants.ResponseType.Xml;
        }

        /// <summary>
        /// Entries must equal the item exactly, ignoring case, so an Accept entry with parameters
        /// such as "application/json;q=0.9" does not match.
        /// </summary>
        public static bool HasHeaderItem(string[] items, string headerItem)
        {
            foreach (var item in items)
            {
                if (string.Compare(headerItem, item, true) == 0)
                    return true;
            }
            return false;
        }

        public static RestConstants.RequestType GetRequestType(HttpContext context)
        {
            var type = RestConstants.RequestType.Get;
            var method = context.Request.RequestType;

            // Enum.Parse accepts any member name case-insensitively, so a method outside the enum,
            // such as OPTIONS, throws ArgumentException. The Get default above is always
            // overwritten.
            type = (RestConstants.RequestType)Enum.Parse(typeof(RestConstants.RequestType), method, true);
            // A POST can carry another verb in a "verb" header; for example, POST with verb DELETE
            // yields Delete.
            if (type == RestConstants.RequestType.Post && context.Request.Headers["verb"] != null)
            {
                type = (RestConstants.RequestType)Enum.Parse(typeof(RestConstants.RequestType), context.Request.Headers["verb"], true);
            }
            // A "verb" header of head forces Head whatever the real method is.
            if (context.Request.Headers["verb"] != null && context.Request.Headers["verb"].ToLower() == "head")
            {
                type = RestConstants.RequestType.Head;
            }
            return type;
        }

        /// <summary>
        /// Serializes only the header argument.
        /// </summary>
        public static string EchoXml(HttpHeader header, RequestDetails details)
        {
            using (var stringWriter = new StringWriter())
            {
                var writer = new XmlTextWriter(stringWriter);
                var serializer = new XmlSerializer(header.GetType());
                serializer.Serialize(writer, header);
                writer.Close();
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Fields marked XmlIgnore, including Context, QueryStringCollection and QueryOptions, are
        /// left out of the output.
        /// </summary>
        public static string RequestXml(RequestDetails details)
        {
            using (var stringWriter = new StringWriter())
            {
                var writer = new XmlTextWriter(stringWriter);
                var serializer = new XmlSerializer(details.GetType());
                serializer.Serialize(writer, details);
                writer.Close();
                return stringWriter.ToString();
            }
        }

        public static string HttpHeaderXml(HttpRequest request)
        {
            using (var stringWriter = new StringWriter())
            {
                var writer = new XmlTextWriter(stringWriter);
                XmlSerializer serializer;
                var header = GetHttpHeader(request);
                serializer = new XmlSerializer(header.GetType());
                serializer.Serialize(writer, header);
                writer.Close();
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Accept types are joined with commas, and Version is not set. Header names are
        /// lower-cased, while server variable names keep their case.
        /// </summary>
        public static HttpHeader GetHttpHeader(HttpRequest request)
        {
            var header = new HttpHeader
            {
                Accept = request.AcceptTypes == null ? null : string.Join(",", request.AcceptTypes),
                Method = request.HttpMethod,
                Type = request.ContentType,
                Length = request.ContentLength,
                Headers = new Dictionary<string, string>()
            };
            foreach (var key in request.Headers.AllKeys)
            {
                header.Headers.Add(key.ToLower(), request.Headers[key]);
            }
            header.ServerVariables = new Dictionary<string, string>();
            foreach (var key in request.ServerVariables.AllKeys)
            {
                header.ServerVariables.Add(key, request.ServerVariables[key]);
            }
            return header;
        }

        /// <summary>
        /// Splits on both '&amp;' and '=' and pairs the tokens by position. For example,
        /// "a=1&amp;b=2" becomes [a,1,b,2], giving a=1 and b=2, while "flag&amp;a=1" becomes
        /// [flag,a,1], giving flag=a. A trailing unpaired token is dropped. Only values are
        /// URL-decoded; names are kept as given.
        /// </summary>
        public static NameValueCollection FromQueryString(string queryString, bool decodeValues)
        {
            var collection = new NameValueCollection();
            var arr = queryString.Split(new[] { '&', '=' });
            for (int i = 0; i < arr.Length - 1; i += 2)
            {
                string name = arr[i];
                string value = arr[i + 1];
                collection.Add(name, decodeValues ? HttpUtility.UrlDecode(value) : value);
            }
            return collection;
        }
    }

    /// <summary>
    /// Serializable flat copy of an exception's source, type name, message and stack trace, for the
    /// exception and at most two nested inner exceptions.
    /// </summary>
    [Serializable]
    public class ExceptionInfo
    {
        private string _innerInnerSource;
        private string _innerInnerStack;
        private string _innerInnerType;
        private string _innerMessage;
        private string _innerSource;
        private string _innerStack;
        private string _innerType;
        private string _message;
        private string _source;
        private string _type;

        public ExceptionInfo() {}

        /// <summary>
        /// Levels below the inner-inner exception are dropped, and the inner fields stay null when
        /// there is no inner exception.
        /// </summary>
        public ExceptionInfo(Exception ex)
        {
            Source = ex.Source;
            Type = ex.GetType().ToString();
            Message = ex.Message;
            Stack = ex.StackTrace;
            if (ex.InnerException != null)
            {
                InnerSource = ex.InnerException.Source;
                InnerType = ex.InnerException.GetType().ToString();
                InnerMessage = ex.InnerException.Message;
                InnerStack = ex.InnerException.StackTrace;
                if (ex.InnerException.InnerException != null)
                {
                    InnerInnerSource = ex.InnerException.InnerException.Source;
                    InnerInnerType = ex.InnerException.InnerException.GetType().ToString();
                    InnerInnerMessage = ex.InnerException.InnerException.Message;
                    InnerInnerStack = ex.InnerException.InnerException.StackTrace;
                }
            }
        }

        public string InnerInnerMessage { get; set; }

        public string InnerInnerSource
        {
            get => _innerInnerSource;
            set => _innerInnerSource = value;
        }

        public string InnerInnerStack
        {
            get => _innerInnerStack;
            set => _innerInnerStack = value;
        }

        public string InnerInnerType
        {
            get => _innerInnerType;
            set => _innerInnerType = value;
        }

        public string InnerMessage
        {
            get => _innerMessage;
            set => _innerMessage = value;
        }

        public string InnerSource
        {
            get => _innerSource;
            set => _innerSource = value;
        }

        public string InnerStack
        {
            get => _innerStack;
            set => _innerStack = value;
        }

        public string InnerType
        {
            get => _innerType;
            set => _innerType = value;
        }

        public string Message
        {
            get => _message;
            set => _message = value;
        }

        public string Source
        {
            get => _source;
            set => _source = value;
        }

        public string Stack { get; set; }

        public string Type
        {
            get => _type;
            set => _type = value;
        }
    }
}
