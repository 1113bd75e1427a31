/*
 * Shared names for the Gemini token headers and query items, plus enums for request verb, response
 * format and client device.
 */
namespace SolvaLix.Gemini.Commons.Rest
{
    using System;

    public sealed class RestConstants
    {
        public const string GeminiUserToken = "gemini-username-token";
        public const string GeminiPasswordToken = "gemini-password-token";
        public const string GeminiApiToken = "gemini-api-token";
        /// <summary>
        /// Each verb is a distinct bit so verbs can be combined, and All (65535) sets the low 16
        /// bits, covering every defined verb. RestHelper.GetRequestType parses HTTP method names
        /// into these values case-insensitively.
        /// </summary>
        [Flags]
        public enum RequestType
        {
            All = 65535,
            Delete = 16,
            Get = 1,
            Head = 4,
            Post = 2,
            Put = 8,
        }
        public enum ResponseType
        {
            Xml,
            Json
        }
        public enum DeviceType
        {
            Unspecified,
            IPhone,
            Android,
            Blackberry,
            WindowsMobile
        }
    }
}
