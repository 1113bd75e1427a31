/*
 * Snapshot of a request's method, accept list, content type and length, serialized as an XML
 * header element. Headers and ServerVariables are left out of the XML.
 */
namespace SolvaLix.Gemini.Commons.Rest
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("header")]
    [XmlType("header")]
    public class HttpHeader
    {
        /// <summary>
        /// RestHelper.GetHttpHeader never sets Version.
        /// </summary>
        [XmlElement("version")]
        public string Version;
        [XmlElement("accept")]
        public string Accept;
        [XmlElement("method")]
        public string Method;
        [XmlElement("type")]
        public string Type;
        [XmlElement("length")]
        public long Length;
        /// <summary>
        /// GetHttpHeader fills this with lower-cased header names, so lookups by the lowercase
        /// token constants match.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, string> Headers;
        [XmlIgnore]
        public Dictionary<string, string> ServerVariables;
    }
}
