using System;

using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.System
{
    /// <summary>
    /// One entry of the system log: its type, the text, where it came from and who was signed in.
    /// </summary>
    [Serializable]
    public class SystemMessage : BaseEntity
    {
        /// <summary>
        /// Error is pinned to 0, so Debug is 1 and Information is 2.
        /// </summary>
        public enum SystemMessageType
        {
            Error = 0,
            Debug,
            Information
        }

        public SystemMessageType Type { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public string Username { get; set; }
    }
}
