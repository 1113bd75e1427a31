// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
using System;

namespace MailBee.Mime
{
    [Flags]
    public enum NewAttachmentOptions
    {
        None = 0,
        /// <summary>Shown in the body (referred to by its content id), not offered as a file.</summary>
        Inline = 1
    }

    /// <summary>
    /// Transfer encoding of a part: None leaves the choice to MimeKit.
    /// </summary>
    public enum MailTransferEncoding
    {
        None = 0,
        Base64
    }

    /// <summary>
    /// Priority read from a message's X-Priority (1 highest .. 5 lowest) or Importance header.
    /// </summary>
    public enum MailPriority
    {
        None = 0,
        Highest,
        High,
        Normal,
        Low,
        Lowest
    }
}
