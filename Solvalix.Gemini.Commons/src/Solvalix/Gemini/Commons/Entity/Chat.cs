/*
 * Holds one chat message attached to a card: an optional sender UserId, other user ids as a
 * string, the message text and a full name.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(Chat))]
    public class Chat : BaseEntity
    {
        public int CardId { get; set; }

        public int? UserId { get; set; }

        public string OtherUserIds { get; set; }

        public string Text { get; set; }

        public string Fullname { get; set; }

        /// <summary>
        /// Sets the three strings to empty, so none of them is null on a new message.
        /// </summary>
        public Chat()
        {
            OtherUserIds = string.Empty;
            Text = string.Empty;
            Fullname = string.Empty;
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
