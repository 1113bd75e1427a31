using System;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Breeze
{
    /// <summary>
    /// Represents a incoming message, inquiry or request of some kind.
    /// </summary>
    [Serializable]
    public class Enquiry : BaseEntity
    {
        /// <summary>
        /// How the user made contact.
        /// </summary>
        public EnquirySource Source { get; set; }

        /// <summary>
        /// What type of enquiry or message is this. 
        /// </summary>
        public int? QueueId { get; set; }

        /// <summary>
        /// The original message exactly as it was received. Do not change.
        /// </summary>
        public string RawData { get; set; }

        /// <summary>
        /// The unique identifier for the original message. This can be used to prevent duplication. 
        /// </summary>
        public string RawId { get; set; }

        /// <summary>
        /// The data captured within the enquiry. Typically JSON serialised. 
        /// </summary>
        public string EnquiryData { get; set; }

        /// <summary>
        /// Is permission to contact back, provided? 
        /// </summary>
        public bool CanContact { get; set; }

        /// <summary>
        /// The time the enquiry was received.
        /// </summary>
        public DateTime Received { get; set; }

        /// <summary>
        /// The time the enquiry was acknowledged or processed, if  it has been.
        /// </summary>
        public DateTime? Acknowledged { get; set; }

        /// <summary>
        /// The issue the enquiry was converted to issue into Gemini as, if it has been.
        /// </summary>
        public int? IssueId { get; set; }

        /// <summary>
        /// The project the enquiry was queued to, if it has been.
        /// </summary>
        public int? ProjectId { get; set; }

        /// <summary>
        /// The alert template used to notify, if any.
        /// </summary>
        public int? AlertTemplateId { get; set; }

        /// <summary>
        /// The issue key used for this enquiry, if available.
        /// </summary>
        public string IssueKey { get; set; }

        /// <summary>
        /// The comment associated with this enquiry, if available.
        /// </summary>
        public int? CommentId { get; set; }

        public EnquiryMailbox EnquiryMailbox { get; set; }

        public EnquiryQueue EnquiryQueue { get; set; }

        /// <summary>
        /// Strings start empty rather than null, and Source starts as Unknown. Contact permission
        /// is assumed unless it is cleared.
        /// </summary>
        public Enquiry()
        {
            Source = EnquirySource.Unknown;
            RawData = string.Empty;
            RawId = string.Empty;
            EnquiryData = string.Empty;
            // Stamped with the server's local time at construction, not UTC. Anything that loads a
            // stored enquiry replaces it.
            Received = DateTime.Now;
            CanContact = true;
        }

        /// <summary>
        /// No validation is done here, so every enquiry passes both create and edit checks.
        /// </summary>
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
