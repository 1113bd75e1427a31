using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Commons.Breeze
{
    /// <summary>
    /// Details taken from a phone call. There is no initialisation, so every field is null until it
    /// is set.
    /// </summary>
    public class PhoneEnquiryData
    {
        public PhoneEnquiryData() { }
        /// <summary>
        /// The number called from.
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// The name of the caller, if available.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The email address of the caller, if any.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// The message conveyed.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The message conveyed.
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Url and LandingPage start empty. The remaining fields stay null until they are set.
    /// </summary>
    public class WebsiteEnquiryData
    {
        public WebsiteEnquiryData()
        {
            Url = string.Empty;
            LandingPage = string.Empty;
        }

        /// <summary>
        /// The website url.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// The website landing page.
        /// </summary>
        public string LandingPage { get; set; }

        /// <summary>
        /// The senders email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Sender's name, which may be null.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The issue or event title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The message conveyed.
        /// </summary>
        public string MessageBody { get; set; }
    }

    /// <summary>
    /// Both fields are null until they are set.
    /// </summary>
    public class SmsEnquiryData
    {
        public SmsEnquiryData()
        {
        }

        /// <summary>
        /// The telephone number the SMS was sent from.
        /// </summary>
        public string CellNumber { get; set; }

        /// <summary>
        /// The message conveyed.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// There is no constructor. Attachments stays null until it is assigned, so check it before
    /// iterating. Sent is DateTime.MinValue until it is set.
    /// </summary>
    public class EmailEnquiryData
    {
        /// <summary>
        /// FromEmail of the email.
        /// </summary>
        public string FromEmail { get; set; }

        /// <summary>
        /// FromName of the email.
        /// </summary>
        public string FromName { get; set; }

        /// <summary>
        /// ToEmail email address.
        /// </summary>
        public string ToEmail { get; set; }

        /// <summary>
        /// ToDisplay name.
        /// </summary>
        public string ToDisplayName { get; set; }

        /// <summary>
        /// CC email address.
        /// </summary>
        public string CcEmail { get; set; }

        /// <summary>
        /// BCC email address.
        /// </summary>
        public string BccEmail { get; set; }

        /// <summary>
        /// Priority of the email.
        /// </summary>
        public MailPriority EmailPriority { get; set; }

        /// <summary>
        /// Subject line of the email.
        /// </summary>
        public string SubjectLine { get; set; }

        /// <summary>
        /// The body of the email.
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// When was the email sent.
        /// </summary>
        public global::System.DateTime Sent { get; set; }

        /// <summary>
        /// List of attachments. 
        /// </summary>
        public List<EmailAttachment> Attachments { get; set; }

    }
}
