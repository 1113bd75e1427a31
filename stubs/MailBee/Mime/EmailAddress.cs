// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// E-mail addresses and address lists, parsed and written by MimeKit.
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace MailBee.Mime
{
    public class EmailAddress
    {
        /// <summary>
        /// No address (a message without a From header): empty strings, as MailBee gives, not null.
        /// </summary>
        internal EmailAddress() : this(string.Empty, string.Empty)
        {
        }

        public EmailAddress(string email, string displayName)
        {
            Email = email;
            DisplayName = displayName;
        }

        public string Email { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// The part of the address after the '@' ("example.com"), or an empty string.
        /// </summary>
        public string GetDomain()
        {
            var at = (Email ?? string.Empty).LastIndexOf('@');
            return at < 0 ? string.Empty : Email.Substring(at + 1);
        }

        internal MailboxAddress ToMailbox()
        {
            return new MailboxAddress(DisplayName ?? string.Empty, Email);
        }

        internal static EmailAddress FromMailbox(MailboxAddress mailbox)
        {
            return new EmailAddress(mailbox.Address, mailbox.Name ?? string.Empty);
        }
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
        public void Add(string email, string displayName)
        {
            Add(new EmailAddress(email, displayName));
        }

        /// <summary>
        /// Adds every address of a list separated by commas or semicolons, with or without display
        /// names ("Ann &lt;ann@example.com&gt;; bob@example.com").
        /// </summary>
        public void AddFromString(string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return;
            AddRange(InternetAddressList.Parse(addresses.Replace(';', ',')).Mailboxes.Select(EmailAddress.FromMailbox));
        }

        /// <summary>
        /// The whole list as one string; setting it replaces the list by the addresses parsed from the
        /// string (empty or null leaves the list empty).
        /// </summary>
        public string AsString
        {
            get { return ToAddressList().ToString(); }
            set
            {
                Clear();
                AddFromString(value);
            }
        }

        internal InternetAddressList ToAddressList()
        {
            return new InternetAddressList(this.Where(a => !string.IsNullOrEmpty(a.Email)).Select(a => (InternetAddress)a.ToMailbox()));
        }
    }
}
