/*
 * Shared HTTP client for REST service classes. Subclasses pass a relative path, an optional body
 * object and a verb to GetResponse, which builds an HttpWebRequest against GeminiUrl and attaches
 * credentials and token headers. Any body is sent as XML, and the reply is parsed as JSON or XML
 * according to ResponseType. The public properties configure the connection and are read again on
 * every request. Error bodies that parse become GeminiRestException; otherwise the original
 * WebException or a generic Exception propagates.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Xml.Serialization;
using SolvaLix.Gemini.Commons.Entity;
using SolvaLix.Gemini.Commons.Rest;
using Newtonsoft.Json;
using System.Web;
using System.Xml;

namespace SolvaLix.Gemini.WebServices
{
    public class BaseService
    {

        #region private fields

        /// <summary>
        /// Cache for WhoAmI. It stays null until a lookup returns a user and is never cleared, so
        /// changing GeminiUsername afterwards does not refresh it.
        /// </summary>
        private UserEN currentUser = null;

        #endregion

        #region constructors

        public BaseService()
        {
            
        }

        public BaseService(string url, string username, string password, string apiKey)
        {
            this.GeminiUrl = url;
            this.GeminiUsername = username;
            this.GeminiPassword = password;
            this.GeminiApiKey = apiKey;
        }

        #endregion

        #region public properties

        public string GeminiUrl { get; set; }

        /// <summary>
        /// Selects both the Accept header and the parser; any value other than Json takes the XML
        /// path.
        /// </summary>
        public RestConstants.ResponseType ResponseType { get; set; }

        public string GeminiApiKey { get; set; }

        public string GeminiUsername { get; set; }

        public string GeminiPassword { get; set; }

        /// <summary>
        /// When true, no token headers are sent and keep-alive is switched on; Credentials are
        /// applied either way if set.
        /// </summary>
        public bool WindowsAuthentication { get; set; }

        public bool UseProxy { get; set; }

        /// <summary>
        /// Milliseconds; 0 leaves the HttpWebRequest default timeout in place.
        /// </summary>
        public int HttpTimeout { get; set; }

        public WebProxy Proxy { get; set; }

        public ICredentials Credentials { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Get details about the currently logged in user.
        /// </summary>
        /// <returns>User entity</returns>
        public UserEN WhoAmI()
        {
            if (this.currentUser == null)
            {
                // The username is path-encoded to fit in a URL segment. A null result is not
                // cached, so the next call retries the lookup.
                this.currentUser = GetResponse<UserEN>("/api/users.ashx/users/username/" + EncodeString(GeminiUsername), null, RestConstants.RequestType.Get);
                return this.currentUser;
            }
            else
                return this.currentUser;
        }

        public string EncodeToken(string token)
        {
            // Base64 of the string's bytes in Encoding.Default, e.g. "abc" becomes "YWJj".
            return System.Convert.ToBase64String(Encoding.Default.GetBytes(token));
        }

        public string GetHashedString(string token)
        {
            // The token is the Base64 of the 16-byte MD5 digest, which always gives 24 characters
            // ending in "==".
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            byte[] bs = Encoding.Default.GetBytes(token);
            bs = x.ComputeHash(bs);
            return System.Convert.ToBase64String(bs);
        }

        #endregion

        #region protected methods

        public String GetGeminiUrl(String url)
        {
            // Plain concatenation; every path passed in starts with "/", so a trailing slash on
            // GeminiUrl gives a double slash.
            return this.GeminiUrl + url;
        }

        protected T GetResponse<T>(string url, object o = null, RestConstants.RequestType r = RestConstants.RequestType.Get)
        {
            return ProcessResponse<T>(url, o, r);
        }

        protected String GetDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        private T GetObjectFromResponse<T>(Stream stream)
        {
            if (this.ResponseType == RestConstants.ResponseType.Json)
            {
                string data = String.Empty;
                // The whole body is read into a string and trimmed before Json.NET parses it.
                // Disposing the reader also closes the stream.
                using (StreamReader sr = new StreamReader(stream))
                {
                    data = sr.ReadToEnd();
                }

                if (data != null)
                    data = data.Trim();

                return JsonConvert.DeserializeObject<T>(data);
            }
            else
                return Serializer.ConvertToObject<T>(stream);
        }

        /// <summary>
        /// Tries the error body first as RestError, then as ExceptionInfo, but only if the stream
        /// can seek back to the start. It throws GeminiRestException for whichever parses; if
        /// neither parses, it returns normally and the caller raises its own exception.
        /// </summary>
        private void ThrowResponseException(WebResponse response)
        {
            if (response != null)
            {
                Stream s = response.GetResponseStream();
                if (s != null)
                {
                    RestError error = null;
                    ExceptionInfo exceptionInfo = null;

                    try
                    {
                        error = GetObjectFromResponse<RestError>(s);
                    }
                    catch
                    {
                        if (s.CanSeek)
                        {
                            s.Seek(0, SeekOrigin.Begin);
                            exceptionInfo = GetObjectFromResponse<ExceptionInfo>(s);
                        }
                    }


                    if (error != null)
                        throw new GeminiRestException(error);
                    else if (exceptionInfo != null)
                        throw new GeminiRestException(exceptionInfo);
                }
            }
        }

        /// <summary>
        /// Headers, method, proxy, timeout and content type are all set before GetRequestStream,
        /// because opening the request stream starts the request and HttpWebRequest rejects later
        /// header changes.
        /// </summary>
        private T ProcessResponse<T>(string url, object obj, RestConstants.RequestType requestType)
        {
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;

            webRequest = (HttpWebRequest)WebRequest.Create(GetGeminiUrl(url));

            if (this.Credentials != null)
                webRequest.Credentials = this.Credentials;

            // The username always goes as a Base64 token. A non-empty password takes precedence,
            // so the API key is sent only when the password is null or empty.
            if (!this.WindowsAuthentication)
            {
                webRequest.Headers.Add("gemini-username-token", EncodeToken(this.GeminiUsername));

                if (!String.IsNullOrEmpty(GeminiPassword))
                    webRequest.Headers.Add("gemini-password-token", GetHashedString(this.GeminiPassword));
                else
                    webRequest.Headers.Add("gemini-api-token", EncodeToken(this.GeminiApiKey));
            }

            // Check what REST method
            switch (requestType)
            {
                // An unlisted RequestType leaves Method at the HttpWebRequest default of GET.
                case RestConstants.RequestType.Get:
                    webRequest.Method = "GET";
                    break;
                case RestConstants.RequestType.Post:
                    webRequest.Method = "POST";
                    break;
                case RestConstants.RequestType.Put:
                    webRequest.Method = "PUT";
                    break;
                case RestConstants.RequestType.Delete:
                    webRequest.Method = "DELETE";
                    break;
            }

            if (this.Proxy != null)
            {
                webRequest.Proxy = this.Proxy;
            }

            if (this.HttpTimeout != 0)
            {
                webRequest.Timeout = this.HttpTimeout;
            }
            // Windows authentication handshakes are bound to a connection, so keep-alive is
            // enabled only then; token requests close the connection after each call.
            webRequest.KeepAlive = this.WindowsAuthentication;

            if (this.ResponseType == RestConstants.ResponseType.Json)
            {
                webRequest.Accept = "application/json";
                webRequest.ContentType = "text/xml";

            }
            else
            {
                webRequest.Accept = "text/xml";
                webRequest.ContentType = "text/xml";
            }


            if (obj != null)
            {
                // The body is always XML-serialized as UTF-8, whatever ResponseType is. Closing
                // the writer flushes and ends the request stream.
                XmlWriter xw = new XmlTextWriter(webRequest.GetRequestStream(), Encoding.UTF8);
                XmlSerializer xs = new XmlSerializer(obj.GetType());
                xs.Serialize(xw, obj);
                xw.Close();
            }
            else if (requestType == RestConstants.RequestType.Post)
            {
                // A POST with no body still declares Content-Length 0; other verbs without a body
                // declare none.
                webRequest.ContentLength = 0;
            }

            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // A parsable error body surfaces as GeminiRestException; otherwise the original
                // WebException is rethrown with its stack trace intact.
                ThrowResponseException(ex.Response);
                throw;
            }



            using (webResponse)
            {
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                // DELETE ignores any body and yields default(T): null for reference types, 0 for
                // numbers.
                if (requestType == RestConstants.RequestType.Delete)
                    return default(T);

                else
                {
                    return GetObjectFromResponse<T>(webResponse.GetResponseStream());
                }
            }
            else
            {
                // Reached for non-200 statuses that did not throw, such as 201 or 204, since 4xx
                // and 5xx already raised WebException above. An unparsable body falls through to a
                // generic Exception carrying the status text.
                ThrowResponseException(webResponse);
                throw new Exception(webResponse.StatusDescription);
            }
            }
        }

        protected String EncodeString(String s)
        {
            // Spaces become %20 rather than "+", e.g. "a b" becomes "a%20b", which suits a path
            // segment.
            return HttpUtility.UrlPathEncode(s);
            
        }

        #endregion

    }


}
