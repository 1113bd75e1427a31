/*
 * Sends one email through the SMTP server set up in the Gemini configuration and reports success
 * as a bool, with the mail session log returned through an out string. Send gets a configured
 * MailBee Smtp from ServerManager and fills in the recipient, sender, subject and body. For HTML
 * bodies it first runs EmbedImages, which turns base64 data-URI images into inline attachments. It
 * then adds any extra attachments and connects, sends and disconnects. SendVerbose wraps Send and
 * switches the configuration's debug flag on for the duration of the call, because that flag
 * controls whether the SMTP session log is recorded.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons;
using MailBee.Mime;
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Mailer
{
    public class EmailHelper
    {

        /// <summary>
        /// ServerManager.GetSmtp passes config.SchedulerDebugMode as the log-enabled flag, so
        /// setting it to true here makes the log returned in logFile contain the SMTP conversation.
        /// The previous value is put back after Send returns. The flag lives on the shared config
        /// object, so it stays true while the send is running.
        /// </summary>
        public static bool SendVerbose(GeminiConfiguration config, string subject, string body, string to, string toDisplayName, bool html, out string logFile)
        {
            var currMode = config.SchedulerDebugMode;
            config.SchedulerDebugMode = true;
            var returnValue = Send(config, subject, body, to, toDisplayName, html, out logFile);
            config.SchedulerDebugMode = currMode;
            return returnValue;
        }

        public static bool Send(GeminiConfiguration config, string subject, string body, string to, string toDisplayName, bool html, out string logFile, List<BaseAttachment> attachments = null)
        {
            // Starts empty so that both the early false return and the exception path hand back a
            // defined string.
            logFile = "";

            try
            {
                // An empty or missing recipient returns false with an empty log and never touches
                // the SMTP server.
                if (!to.HasValue())
                    return false;

                var sm = new ServerManager();
                // No persister is passed, so when M365 OAuth is used any refreshed token cache is
                // only written back into the config's TokenStore property and not saved through a
                // callback.
                var mailer = sm.GetSmtp(config, null);

                // Clearing first means the message goes only to this one recipient.
                mailer.To.Clear();
                mailer.To.Add(to, toDisplayName);
                mailer.From.Email = config.SMTPFromEmailAddress;
                mailer.From.DisplayName = config.SMTPFromDisplayName;
                mailer.Subject = subject;

                if (html)
                {
                    // EmbedImages rewrites data-URI images into cid references and adds them to
                    // mailer.Message as inline attachments, so the body must be set from its
                    // return value.
                    mailer.Message.BodyHtmlText = EmbedImages(ref mailer, body);
                }
                else
                {
                    mailer.Message.BodyPlainText = body;
                }
                mailer.Charset = "UTF-8";
                // HTML parts are sent as Base64, which carries UTF-8 text unchanged.
                mailer.Message.MailTransferEncodingHtml = MailTransferEncoding.Base64;

                //attach custom attachments
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (var x in attachments)
                    {
                        // Each custom attachment is added from its in-memory Content bytes under
                        // ShortFileName, using its own ContentType and Base64 transfer encoding.
                        mailer.Message.Attachments.Add(x.Content, x.ShortFileName, null, x.ContentType, null, NewAttachmentOptions.None, MailTransferEncoding.Base64);
                    }
                }

                mailer.Connect();
                mailer.Send();
                try
                {
                    // dont fail if this shows an exception
                    mailer.Disconnect();
                }
                catch
                {
                }
                // The memory log's CRLF line breaks are turned into <br/> so the log can be shown
                // as HTML. This is only reached after a successful send.
                logFile = mailer.Log.GetMemoryLog().Replace("\r\n", "<br/>");
                return true;
            }
            catch (Exception ex)
            {
                // On any failure the exception message is appended after a newline. Because the
                // exception skips the log capture above, the session log is not included.
                logFile += Environment.NewLine + ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Each entry becomes the subtype in the data:image/&lt;type&gt; prefix that EmbedImages
        /// searches for. "jpeg" and "jpg" are both listed because each prefix is matched literally.
        /// </summary>
        private static string[] EmbedImagesType = { "png", "jpeg", "jpg" };

        /// <summary>
        /// Scans the body once per image type. Group 1 of the regex captures the base64 payload,
        /// and group 0 captures the whole img tag. The counter is shared across all types, so
        /// content ids never repeat within one message: two PNGs and one JPG become geminiPic1,
        /// geminiPic2 and geminiPic3. A payload that fails to decode still uses up a number, and
        /// its tag is left unchanged.
        /// </summary>
        private static string EmbedImages(ref MailBee.SmtpMail.Smtp mailer, string body)
        {
            // check any embedded images
            var foundImage = 0;
            foreach(var type in EmbedImagesType)
            {
                var filter = new System.Text.RegularExpressions.Regex("<img\\s+[^>]*src=\"data:image/"+ type + ";base64,([^\"]*)\"[^>]*>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                foreach (System.Text.RegularExpressions.Match m in filter.Matches(body))
                {
                    foundImage++;
                    var attachName = "geminiPic" + foundImage;
                    try
                    {
                        mailer.Message.Attachments.Add(Convert.FromBase64String(m.Groups[1].Value), string.Empty, attachName, "image/" + type, null, NewAttachmentOptions.Inline);
                        // The whole original tag is replaced by a bare img pointing at the content
                        // id, so any other attributes on the tag (width, alt and so on) are
                        // dropped.
                        body = body.Replace(m.Groups[0].Value, string.Format("<img src='cid:{0}' />", attachName));
                    }
                    catch
                    {
                        //dont fail for conversion error
                    }
                }
            }
            return body;
        }
            
    }
}
