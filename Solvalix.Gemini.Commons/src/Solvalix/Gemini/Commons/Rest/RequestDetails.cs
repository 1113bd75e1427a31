/*
 * Holds a parsed REST request and reads the Gemini authentication tokens from it.
 * RestHelper.GetRequestDetails fills the path, parameters, query string, formats and Header. The
 * token members then read Header.Headers and QueryStringCollection, so both must be set before any
 * of those members is used.
 */
using System.Collections.Generic;
using SolvaLix.Gemini.Commons.Entity;

namespace SolvaLix.Gemini.Commons.Rest
{
    using System;
    using System.Collections.Specialized;
    using System.Web;
    using System.Xml.Serialization;

    [Serializable]
    [XmlType("request")]
    public class RequestDetails
    {
        [XmlIgnore]
        public HttpContext Context;
        [XmlElement("PathInfo")]
        public string PathInfo;
        [XmlElement("Method")]
        public string Method;
        [XmlElement("QueryString")]
        public string QueryString;
        [XmlIgnore]
        public NameValueCollection QueryStringCollection;
        [XmlElement("IsAuthenticated")]
        public bool IsAuthenticated = false;
        [XmlElement("RequiresAuthentication")]
        public bool RequiresAuthentication = false;
        [XmlElement("RequestType")]
        public RestConstants.RequestType RequestType;
        [XmlElement("ResponseType")]
        public RestConstants.ResponseType ResponseType;
        [XmlElement("User")]
        public UserEN User;
        [XmlElement("Parameters")]
        public List<string> Parameters;
        [XmlElement("PreConditions")]
        public List<string> PreConditions;
        [XmlIgnore]
        public Dictionary<string, string> QueryOptions;
        [XmlElement("HttpHeader")]
        public HttpHeader Header;
        [XmlElement("Device")]
        public RestConstants.DeviceType Device;

        /// <summary>
        /// Username and API tokens may arrive either as a header or as a query string item, while
        /// the password token is accepted only as a header.
        /// </summary>
        public bool HasGeminiUsernameToken =>
            Header.Headers.ContainsKey(RestConstants.GeminiUserToken)||HasQueryStringItem("gemini-username-token");
        public bool HasGeminiPasswordToken => Header.Headers.ContainsKey(RestConstants.GeminiPasswordToken);
        public bool HasGeminiApiToken => (Header.Headers.ContainsKey(RestConstants.GeminiApiToken))||HasQueryStringItem("gemini-api-token");

        public string GeminiUsernameToken
        {
            get
            {
                if (!HasGeminiUsernameToken) return "";
                return GetToken(RestConstants.GeminiUserToken);
            }
        }
        public string GeminiPasswordToken
        {
            get
            {
                if (!HasGeminiPasswordToken) return "";
                // Unlike the other tokens, the password header value is returned as sent, without
                // Base64 decoding.
                return Header.Headers[RestConstants.GeminiPasswordToken];
            }
        }
        public string GeminiApiToken
        {
            get
            {
                if (!HasGeminiApiToken) return "";
                return GetToken(RestConstants.GeminiApiToken);
            }            
        }

        /// <summary>
        /// Base64-decodes the token using the platform default encoding; invalid Base64 throws
        /// FormatException. When both a header and a query item exist, the query value is decoded
        /// last and wins. For example, "dXNlcg==" yields "user".
        /// </summary>
        private string GetToken(string tokenName)
        {
            var tokenValue = "";
            if (Header.Headers.ContainsKey(tokenName))
            {
                tokenValue = System.Text.Encoding.Default.GetString(Convert.FromBase64String(Header.Headers[tokenName]));
            }
            if (HasQueryStringItem(tokenName))
            {
                tokenValue = System.Text.Encoding.Default.GetString(Convert.FromBase64String(GetQueryStringItem(tokenName)));
            }

            return tokenValue;
        }

        /// <summary>
        /// A key present with an empty value counts as absent. QueryStringCollection must not be
        /// null.
        /// </summary>
        public bool HasQueryStringItem(string key)
        {
            if(!string.IsNullOrEmpty(QueryStringCollection.Get(key)))
                return true;

            return false;
        }

        public string GetQueryStringItem(string key)
        {
            return QueryStringCollection.Get(key);
        }
    }
}
