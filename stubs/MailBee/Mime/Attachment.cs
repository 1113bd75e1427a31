// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Attachments of a message: the bytes plus the details of their MIME part.
using System.Collections.Generic;
using System.IO;
using MimeKit;
using MimeKit.Utils;

namespace MailBee.Mime
{
    public class Attachment
    {
        private readonly byte[] data;

        internal Attachment(byte[] data, string filename, string contentId, string contentType, bool isInline, MailTransferEncoding encoding)
        {
            this.data = data ?? new byte[0];
            Filename = filename ?? string.Empty;
            // Every attachment has a content id, so a body can be searched for it; one is made when
            // the part has none.
            ContentID = string.IsNullOrEmpty(contentId) ? MimeUtils.GenerateMessageId() : contentId;
            ContentType = string.IsNullOrEmpty(contentType) ? MimeTypes.GetMimeType(Filename) : contentType;
            IsInline = isInline;
            Encoding = encoding;
        }

        public string Filename { get; private set; }

        public string ContentID { get; private set; }

        public string ContentType { get; private set; }

        public bool IsInline { get; private set; }

        internal MailTransferEncoding Encoding { get; private set; }

        public byte[] GetData()
        {
            return data;
        }

        internal MimePart ToMimePart()
        {
            var part = new MimePart(MimeKit.ContentType.Parse(ContentType))
            {
                Content = new MimeContent(new MemoryStream(data)),
                ContentId = ContentID,
                ContentDisposition = new ContentDisposition(IsInline ? ContentDisposition.Inline : ContentDisposition.Attachment),
                ContentTransferEncoding = Encoding == MailTransferEncoding.Base64 ? ContentEncoding.Base64 : ContentEncoding.Default
            };
            if (Filename.Length > 0)
                part.FileName = Filename;
            return part;
        }

        internal static Attachment FromMimeEntity(MimeEntity entity)
        {
            var data = new MemoryStream();
            var part = entity as MimePart;
            string filename;
            if (part != null)
            {
                if (part.Content != null)
                    part.Content.DecodeTo(data);
                filename = part.FileName;
            }
            else
            {
                // An attached message (message/rfc822) is kept whole, as an .eml file.
                ((MessagePart)entity).Message.WriteTo(data);
                filename = entity.ContentDisposition != null && entity.ContentDisposition.FileName != null ? entity.ContentDisposition.FileName : "message.eml";
            }
            var isInline = entity.ContentDisposition != null ? !entity.ContentDisposition.IsAttachment : entity.ContentId != null;
            return new Attachment(data.ToArray(), filename, entity.ContentId, entity.ContentType.MimeType, isInline, MailTransferEncoding.None);
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
        /// <summary>
        /// Attaches a file from disk under its own name.
        /// </summary>
        public void Add(string path)
        {
            Add(new Attachment(File.ReadAllBytes(path), Path.GetFileName(path), null, null, false, MailTransferEncoding.None));
        }

        /// <summary>
        /// Attaches bytes. The headers argument is accepted and not used: the part's headers follow
        /// from the other arguments.
        /// </summary>
        public void Add(byte[] data, string filename, string contentId, string contentType, HeaderCollection headers, NewAttachmentOptions options, MailTransferEncoding encoding = MailTransferEncoding.None)
        {
            Add(new Attachment(data, filename, contentId, contentType, (options & NewAttachmentOptions.Inline) != 0, encoding));
        }
    }
}
