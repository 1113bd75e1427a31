// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), which no registry serves.
// The item types callers read; none is ever returned, since no request reaches a server.
using System;
using System.Collections.Generic;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType
    {
        HTML,
        Text
    }

    public class Item
    {
        public MimeContent MimeContent { get; internal set; }

        public void Load()
        {
            throw ExchangeService.Unavailable("Load");
        }

        public void Delete(DeleteMode deleteMode)
        {
            throw ExchangeService.Unavailable("Delete");
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            throw ExchangeService.Unavailable("Update");
        }
    }

    public class EmailMessage : Item
    {
        public string Subject { get; internal set; }

        public MessageBody Body { get; internal set; }

        public EmailAddress From { get; internal set; }

        public EmailAddressCollection ToRecipients { get; internal set; }

        public EmailAddressCollection CcRecipients { get; internal set; }

        public EmailAddressCollection BccRecipients { get; internal set; }

        public bool HasAttachments { get; internal set; }

        public AttachmentCollection Attachments { get; internal set; }

        public DateTime DateTimeSent { get; internal set; }

        public DateTime DateTimeReceived { get; internal set; }

        public InternetMessageHeaderCollection InternetMessageHeaders { get; internal set; }

        public string InternetMessageId { get; internal set; }

        public bool IsRead { get; set; }
    }

    public class MessageBody
    {
        public BodyType BodyType { get; internal set; }

        public string Text { get; internal set; }
    }

    public class MimeContent
    {
        public byte[] Content { get; internal set; }
    }

    public class EmailAddress
    {
        public string Address { get; internal set; }

        public string Name { get; internal set; }
    }

    public class EmailAddressCollection : List<EmailAddress>
    {
    }

    public abstract class Attachment
    {
        public string Name { get; internal set; }

        public string ContentId { get; internal set; }

        public string ContentType { get; internal set; }
    }

    public class FileAttachment : Attachment
    {
        public bool IsInline { get; internal set; }

        public byte[] Content { get; internal set; }

        public void Load()
        {
            throw ExchangeService.Unavailable("Load");
        }
    }

    public class ItemAttachment : Attachment
    {
        public Item Item { get; internal set; }

        public void Load(PropertySet propertySet)
        {
            throw ExchangeService.Unavailable("Load");
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    public class InternetMessageHeader
    {
        public string Name { get; internal set; }

        public string Value { get; internal set; }
    }

    public class InternetMessageHeaderCollection : List<InternetMessageHeader>
    {
    }
}
