/*
 * Sends one email through the given SMTP server with the MailBee library. It returns false without
 * sending when the recipient list or the body is empty, and returns true once the message is sent.
 * Recipients are passed as address-list strings, the body is set as HTML or plain text, and any
 * exception is rethrown to the caller instead of becoming false.
 */
using System;
using MailBee.SmtpMail;

namespace Solvalix.Foundation.Utility.Mail
{
    public class Emailer
    {
        public static bool Send(SmtpServer mailServer, string subject, string message, string toList, string ccList, string bccList, string from, string fromDisplayName , string[] attachments, bool html)
        {
            try
            {
                // Check input
                if (string.IsNullOrEmpty(toList)) { return false; }
                if (string.IsNullOrEmpty(message)) { return false; }

                // The library's global license key is set on every call, before an Smtp object is
                // created.
                MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";

                Smtp MailBeeSmtp = new Smtp();
                MailBeeSmtp.SmtpServers.Add(mailServer);
                MailBeeSmtp.To.Clear();
                MailBeeSmtp.To.AsString = toList;
                MailBeeSmtp.Cc.AsString = ccList;
                MailBeeSmtp.Bcc.AsString = bccList;
                MailBeeSmtp.From.Email = from;
                MailBeeSmtp.From.DisplayName = fromDisplayName;
                MailBeeSmtp.Subject = subject;

                if (html)
                    MailBeeSmtp.Message.BodyHtmlText = message;
                else
                    MailBeeSmtp.Message.BodyPlainText = message;

                MailBeeSmtp.Charset = "UTF-8";
                // The text uses UTF-8, and the HTML part is Base64-encoded for transfer.
                MailBeeSmtp.Message.MailTransferEncodingHtml = MailBee.Mime.MailTransferEncoding.Base64;

                // Only check for attachments if there are any.
                if (attachments != null)
                {
                    foreach (string item in attachments)
                    {
                        // Null or empty paths in the attachment array are skipped rather than
                        // attached.
                        if (!String.IsNullOrEmpty(item))
                            MailBeeSmtp.AddAttachment(item);
                    }
                }
                
                MailBeeSmtp.Connect();
                MailBeeSmtp.Send();
                MailBeeSmtp.Disconnect();
                return true;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
