// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// A mail message: built into a MimeKit message for sending, filled from one that was received.
// Its public properties are plain data, so the message serializes to JSON as it stands.
using System;
using System.Globalization;
using System.Linq;
using MimeKit;

namespace MailBee.Mime
{
    public class MailMessage
    {
        public MailMessage()
        {
            From = new EmailAddress();
            To = new EmailAddressCollection();
            Cc = new EmailAddressCollection();
            Bcc = new EmailAddressCollection();
            Attachments = new AttachmentCollection();
            Headers = new HeaderCollection();
            Charset = "utf-8";
        }

        public EmailAddress From { get; set; }

        public EmailAddressCollection To { get; private set; }

        public EmailAddressCollection Cc { get; private set; }

        public EmailAddressCollection Bcc { get; private set; }

        public string Subject { get; set; }

        public string BodyPlainText { get; set; }

        public string BodyHtmlText { get; set; }

        /// <summary>
        /// Transfer encoding of the HTML body when the message is sent.
        /// </summary>
        public MailTransferEncoding MailTransferEncodingHtml { get; set; }

        public AttachmentCollection Attachments { get; private set; }

        public bool HasAttachments
        {
            get { return Attachments.Count > 0; }
        }

        /// <summary>
        /// The headers a received message carried (not written when a message is sent).
        /// </summary>
        public HeaderCollection Headers { get; private set; }

        public string RawHeader
        {
            get { return Headers.ToString(); }
        }

        /// <summary>
        /// The message's date (its Date header once received); UTC for received messages.
        /// </summary>
        public DateTime Date { get; set; }

        public DateTime DateSent { get; set; }

        /// <summary>
        /// When the server got the message (the IMAP internal date, else the newest Received
        /// header); DateTime.MinValue when unknown.
        /// </summary>
        public DateTime DateReceived { get; internal set; }

        /// <summary>
        /// The Message-ID header with its angle brackets ("&lt;id@host&gt;").
        /// </summary>
        public string MessageID { get; set; }

        public MailPriority Priority { get; internal set; }

        /// <summary>
        /// The message's id in the mailbox it came from: the POP3 UID (string) or the IMAP UID (long).
        /// </summary>
        public object UidOnServer { get; internal set; }

        internal string Charset { get; set; }

        /// <summary>
        /// Whether the message has a body of the given type ("text/html" or "text/plain"). The second
        /// argument is accepted and not used.
        /// </summary>
        public bool IsBodyAvail(string contentType, bool flag)
        {
            if (string.Equals(contentType, "text/html", StringComparison.OrdinalIgnoreCase))
                return !string.IsNullOrEmpty(BodyHtmlText);
            if (string.Equals(contentType, "text/plain", StringComparison.OrdinalIgnoreCase))
                return !string.IsNullOrEmpty(BodyPlainText);
            return false;
        }

        internal MimeMessage ToMimeMessage()
        {
            var message = new MimeMessage();
            if (!string.IsNullOrEmpty(From.Email))
                message.From.Add(From.ToMailbox());
            message.To.AddRange(To.ToAddressList());
            message.Cc.AddRange(Cc.ToAddressList());
            message.Bcc.AddRange(Bcc.ToAddressList());
            message.Subject = Subject ?? string.Empty;
            if (Date != default(DateTime))
                message.Date = Date;
            if (!string.IsNullOrEmpty(MessageID))
                message.Headers[HeaderId.MessageId] = "<" + MessageID.Trim('<', '>', ' ') + ">";

            TextPart plain = null, html = null;
            if (!string.IsNullOrEmpty(BodyPlainText))
            {
                plain = new TextPart(MimeKit.Text.TextFormat.Plain);
                plain.SetText(Charset, BodyPlainText);
            }
            if (!string.IsNullOrEmpty(BodyHtmlText))
            {
                html = new TextPart(MimeKit.Text.TextFormat.Html);
                html.SetText(Charset, BodyHtmlText);
                if (MailTransferEncodingHtml == MailTransferEncoding.Base64)
                    html.ContentTransferEncoding = ContentEncoding.Base64;
            }
            MimeEntity body;
            if (plain != null && html != null)
                body = new MultipartAlternative { plain, html };
            else
                body = (MimeEntity)html ?? plain ?? new TextPart(MimeKit.Text.TextFormat.Plain) { Text = string.Empty };

            if (Attachments.Any(a => a.IsInline))
            {
                var related = new MultipartRelated { body };
                foreach (var attachment in Attachments.Where(a => a.IsInline))
                    related.Add(attachment.ToMimePart());
                body = related;
            }
            if (Attachments.Any(a => !a.IsInline))
            {
                var mixed = new Multipart("mixed") { body };
                foreach (var attachment in Attachments.Where(a => !a.IsInline))
                    mixed.Add(attachment.ToMimePart());
                body = mixed;
            }
            message.Body = body;
            return message;
        }

        internal static MailMessage FromMimeMessage(MimeMessage message)
        {
            var result = new MailMessage();
            var from = message.From.Mailboxes.FirstOrDefault();
            if (from != null)
                result.From = EmailAddress.FromMailbox(from);
            result.To.AddRange(message.To.Mailboxes.Select(EmailAddress.FromMailbox));
            result.Cc.AddRange(message.Cc.Mailboxes.Select(EmailAddress.FromMailbox));
            result.Bcc.AddRange(message.Bcc.Mailboxes.Select(EmailAddress.FromMailbox));
            result.Subject = message.Subject ?? string.Empty;
            result.BodyPlainText = message.TextBody ?? string.Empty;
            result.BodyHtmlText = message.HtmlBody ?? string.Empty;
            if (message.Headers.Contains(HeaderId.Date))
                result.Date = result.DateSent = message.Date.UtcDateTime;
            result.DateReceived = LastReceived(message);
            if (!string.IsNullOrEmpty(message.MessageId))
                result.MessageID = "<" + message.MessageId + ">";
            result.Priority = PriorityOf(message);
            foreach (var header in message.Headers)
                result.Headers.Add(new Header(header.Field, header.Value));
            foreach (var entity in message.BodyParts)
            {
                var part = entity as MimePart;
                var isBodyText = part is TextPart && !part.IsAttachment && (part.ContentType.IsMimeType("text", "plain") || part.ContentType.IsMimeType("text", "html"));
                if ((part != null && !isBodyText) || entity is MessagePart)
                    result.Attachments.Add(Attachment.FromMimeEntity(entity));
            }
            return result;
        }

        /// <summary>
        /// A message of headers only (as an IMAP header download gives them).
        /// </summary>
        internal static MailMessage FromHeaders(HeaderList headers)
        {
            return FromMimeMessage(new MimeMessage(headers.Cast<object>().ToArray()));
        }

        /// <summary>
        /// The date of the topmost Received header (the one the receiving server added), in UTC.
        /// </summary>
        private static DateTime LastReceived(MimeMessage message)
        {
            var received = message.Headers.FirstOrDefault(h => h.Id == HeaderId.Received);
            DateTimeOffset date;
            if (received != null && received.Value.Contains(";") &&
                MimeKit.Utils.DateUtils.TryParse(received.Value.Substring(received.Value.LastIndexOf(';') + 1).Trim(), out date))
            {
                return date.UtcDateTime;
            }
            return default(DateTime);
        }

        private static MailPriority PriorityOf(MimeMessage message)
        {
            var xPriority = message.Headers[HeaderId.XPriority];
            int level;
            if (!string.IsNullOrEmpty(xPriority) && int.TryParse(xPriority.Trim().Substring(0, 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out level) && level >= 1 && level <= 5)
                return (MailPriority)level;
            switch ((message.Headers[HeaderId.Importance] ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "high":
                    return MailPriority.High;
                case "normal":
                    return MailPriority.Normal;
                case "low":
                    return MailPriority.Low;
            }
            return MailPriority.None;
        }
    }

    public class MailMessageCollection : System.Collections.Generic.List<MailMessage>
    {
    }
}
