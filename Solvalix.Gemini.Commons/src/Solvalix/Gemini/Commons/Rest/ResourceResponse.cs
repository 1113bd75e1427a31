/*
 * Carries what a handler returns: a body, a status code, extra headers, an optional ETag and
 * Last-Modified value, and a new location.
 */
namespace SolvaLix.Gemini.Commons.Rest
{
    using System;
    using System.Collections.Specialized;
    using System.Net;
    public class ResourceResponse
    {
        private string _etag;
        private NameValueCollection _headers = new NameValueCollection();
        private DateTime? _lastModifiedHeader;
        public object Body;
        public string ETag
        {
            get => _etag;
            set => _etag = value;
        }
        /// <summary>
        /// An empty ETag string still counts as present; only null means there is no ETag.
        /// </summary>
        public bool HasETag => (ETag != null);
        public bool HasLastModifed => _lastModifiedHeader.HasValue;
        public NameValueCollection Headers => _headers;
        public DateTime? LastModifed
        {
            get => _lastModifiedHeader;
            set => _lastModifiedHeader = value;
        }
        public string NewLocation;
        /// <summary>
        /// Defaults to 200 OK unless the handler changes it.
        /// </summary>
        public HttpStatusCode StatusCode = HttpStatusCode.OK;
    }
}
