using System;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.System
{
    /// <summary>
    /// One entry of the system log. New messages are Information from the Gemini source, with an
    /// empty user and text.
    /// </summary>
    [Serializable]
    public class SystemMessage : BaseEntity
    {
        /// <summary>
        /// Stored by number: Error is 0, Debug 1, Information 2.
        /// </summary>
        public enum SystemMessageType
        {
            Error = 0,
            Debug,
            Information
        }

        public const string MessageSourceGemini = "Gemini";

        public SystemMessage()
        {
            Type = SystemMessageType.Information;
            Source = MessageSourceGemini;
            Username = string.Empty;
            Message = string.Empty;
        }

        public SystemMessageType Type { get; set; }

        public string Message { get; set; }

        public string Source { get; set; }

        public string Username { get; set; }
    }
}
