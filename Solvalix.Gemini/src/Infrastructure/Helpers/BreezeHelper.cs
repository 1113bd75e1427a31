/*
 * Sends email through MailBee SMTP, builds the Razor model and rendered text for alert mails about
 * an issue, and maps setting strings to MailBee SMTP options. SendTest and Send follow one path: a
 * ServerManager supplies a configured Smtp object, then recipients, sender and body are set, and
 * inline base64 images become attachments through EmbedImages. After that, Connect, Send and
 * Disconnect run in that order and the session log is returned as HTML.
 * GetAlertTypeBreezeTemplateModel fills the model that GenerateHtml hands to RazorCacheManager,
 * using the GeminiUrl set by the constructor for item and close-ticket links. GetImapFolders and
 * Test open and close mailbox connections through EnquiryMailboxProcessor.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Web.Mvc.Razor;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Mailer;
using HtmlAgilityPack;
using MailBee.Mime;
using MailBee.SmtpMail;
using Rhino.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;
using Solvalix.Foundation.Utility.Helpers;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class BreezeHelper
    {
        /// <summary>
        /// Menu entry for WriteMenu; a child is linked by its ParentName equalling another node's
        /// Name, not its FullName.
        /// </summary>
        class Node
        {
            public string Name { get; set; }
            public string FullName { get; set; }
            public string ParentName { get; set; }
            public int Level { get; set; }
        }

        /// <summary>
        /// Base for every link this helper builds; GetIssueUrl appends "project/..." with no
        /// separator, so the value needs its trailing slash. The parameterless constructor leaves
        /// it null, and the links then start with the relative path.
        /// </summary>
        public string GeminiUrl { get; private set; }

        public BreezeHelper() { }

        public BreezeHelper(string baseUrl)
        {
            GeminiUrl = baseUrl;
        }

        public AlertTemplate Template { get; private set; }

        /// <summary>
        /// Image subtypes EmbedImages scans for, one regex each in this order, which sets the order
        /// of the content-id numbers.
        /// </summary>
        static string[] EmbedImagesType = new string[] { "png", "jpeg", "jpg" };

        /// <summary>
        /// Same call and result as SendTest.
        /// </summary>
        public static bool SendVerbose(GeminiConfiguration config, EnquirySmtpServer smtpServer, string subject, string body, string to, string toDisplayName, bool html, out string logFile)
        {
            return SendTest(config, smtpServer, subject, body, to, toDisplayName, html, out logFile);
        }

        /// <summary>
        /// Sends one message to a single address and returns true once Send completes. It returns
        /// false when there is no recipient or anything throws. Unlike Send, the sender comes from
        /// the server username when that contains "@", otherwise from the configured from address.
        /// </summary>
        public static bool SendTest(GeminiConfiguration config, EnquirySmtpServer smtpServer, string subject, string body, string to, string toDisplayName, bool html, out string logFile)
        {
            logFile = string.Empty;

            try
            {
                // An empty recipient returns false with logFile left empty.
                if (!to.HasValue())
                    return false;

                ServerManager manager = new ServerManager();
                // No token-store callback is given here, unlike Send.
                MailBee.SmtpMail.Smtp mailer = manager.GetSmtp(smtpServer, GeminiApp.Config, null);
                mailer.To.Clear();
                mailer.To.Add(to, toDisplayName);

                if (smtpServer.Username.Contains("@"))
                {
                    mailer.From.Email = smtpServer.Username;
                    mailer.From.DisplayName = smtpServer.Username;
                }
                else
                {
                    mailer.From.Email = config.SMTPFromEmailAddress;
                    mailer.From.DisplayName = config.SMTPFromDisplayName;
                }

                
                mailer.Subject = subject;

                // EmbedImages adds inline attachments to mailer.Message and returns the rewritten
                // body, so it must run before the body is assigned.
                if (html)
                    mailer.Message.BodyHtmlText = EmbedImages(ref mailer, body);
                else
                    mailer.Message.BodyPlainText = body;

                mailer.Charset = "UTF-8";
                mailer.Message.MailTransferEncodingHtml = MailBee.Mime.MailTransferEncoding.Base64;

                mailer.Connect();
                mailer.Send();
              
                // A failed disconnect is ignored because the message has already gone; the result
                // stays true.
                try { mailer.Disconnect(); }
                catch { }

                // Log line breaks become <br/> so the log can be shown in a page.
                logFile = mailer.Log.GetMemoryLog().Replace("\r\n", "<br/>");

                return true;
            }
            catch(Exception ex)
            {
                // logFile is still empty at this point, so it becomes a newline followed by the
                // exception message.
                logFile += Environment.NewLine + ex.Message;
            }

            return false;
        }

        /// <summary>
        /// For each type, finds &lt;img&gt; tags whose double-quoted src is
        /// "data:image/&lt;type&gt;;base64,...", decodes the payload into an inline attachment and
        /// replaces the whole tag with &lt;img src='cid:name' /&gt;, dropping its other attributes.
        /// The counter runs across types: one png and two jpg tags give geminiPic1, then geminiPic2
        /// and geminiPic3. A payload that fails to decode is skipped with the tag unchanged, but
        /// its number is still used up.
        /// </summary>
        static string EmbedImages(ref MailBee.SmtpMail.Smtp mailer, string body)
        {
            int num = 0;
            foreach (var type in EmbedImagesType)
            {
                Regex regex = new Regex("<img\\s+[^>]*src=\"data:image/" + type + ";base64,([^\"]*)\"[^>]*>", RegexOptions.IgnoreCase);

                foreach (Match match in regex.Matches(body))
                {
                    num++;
                    var name = "geminiPic" + num;

                    try
                    {
                        mailer.Message.Attachments.Add(Convert.FromBase64String(match.Groups[1].Value), string.Empty, name, "image/" + type, null, NewAttachmentOptions.Inline, MailTransferEncoding.None);
                        // Replace swaps every identical copy of the matched tag at once.
                        body = body.Replace(match.Groups[0].Value, string.Format("<img src='cid:{0}' />", name));
                    }
                    catch
                    {

                    }
                }
            }

            return body;
        }


        /// <summary>
        /// Full send with sender, cc, bcc and optional file attachments. It returns true or false
        /// and fills logFile as SendTest does.
        /// </summary>
        public static bool Send(GeminiConfiguration config, EnquirySmtpServer smtpServer, IEnquirySmtpServerRepository enquirySmtpServerRepository, string subject, string body, string from, string fromDisplayName, string to, string toDisplayName, string cc, string bcc, bool html, out string logFile, List<IssueAttachment> attachments = null)
        {
            logFile = string.Empty;

            try
            {
                if (!to.HasValue())
                    return false;
                
                if (GeminiApp.GeminiLicense.LicenseType == LicenseType.Trial)
                {
                    if (from.HasValue() && from.Contains("@hosted.example", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var companyName = GeminiApp.Config.Url;

                        if (companyName.Contains(".hosted.example", StringComparison.InvariantCultureIgnoreCase))
                        {
                            companyName = companyName.Substring(0, companyName.IndexOf('.')).ReplaceIgnoreCase("http://", string.Empty).ReplaceIgnoreCase("https://", string.Empty);

                            if (companyName.HasValue())
                            {
                                fromDisplayName = companyName + "@hosted.example";
                            }
                        }
                    }
                }

                ServerManager manager = new ServerManager();

                // The callback ignores its argument and saves smtpServer through the repository
                // whenever the token store changes.
                MailBee.SmtpMail.Smtp mailer = manager.GetSmtp(smtpServer, GeminiApp.Config, (tokenStore) =>
                {
                    enquirySmtpServerRepository.UpdateTokenStore(smtpServer);
                });
                mailer.To.Clear();

                // With no display name, or with several addresses separated by ';', the string is
                // parsed as an address list and toDisplayName is not used.
                if(toDisplayName.IsEmpty() || to.Contains(";"))
                    mailer.To.AddFromString(to);
                else
                    mailer.To.Add(to, toDisplayName);

                mailer.From.Email = from;
                mailer.From.DisplayName = fromDisplayName;
                mailer.Subject = subject;

                if (cc.HasValue())
                    mailer.Cc.AddFromString(cc);

                if (bcc.HasValue())
                    mailer.Bcc.AddFromString(bcc);

                if (html)
                    mailer.Message.BodyHtmlText = EmbedImages(ref mailer, body);
                else
                    mailer.Message.BodyPlainText = body;

                mailer.Charset = "UTF-8";
                mailer.Message.MailTransferEncodingHtml = MailBee.Mime.MailTransferEncoding.Base64;

                // Files go in as ordinary base64 parts after any inline images that EmbedImages
                // added to the same collection.
                if (attachments != null && attachments.Count > 0)
                {
                    foreach (var file in attachments)
                    {
                        mailer.Message.Attachments.Add(file.Content, file.ShortFileName, null, file.ContentType, null, NewAttachmentOptions.None, MailTransferEncoding.Base64);
                    }
                }

                mailer.Connect();
                mailer.Send();

                try { mailer.Disconnect(); }
                catch { }

                logFile = mailer.Log.GetMemoryLog().Replace("\r\n", "<br/>");

                return true;
            }
            catch (Exception ex) { logFile += Environment.NewLine + ex.Message; }

            return false;
        }

        string GetIssueUrl(IssueDto issue)
        {
            return $"{GeminiUrl}project/{issue.EscapedProjectCode}/{issue.Entity.ProjectId}/item/{issue.Entity.Id}";
        }

        /// <summary>
        /// Builds the issue model, then replaces its bag with the given one. New-user details are
        /// copied only when the mailbox and its options are present.
        /// </summary>
        public AlertTypeBreezeTemplateModel GetAlertTypeBreezeTemplateModel(ProcessBag bag)
        {
            var model = GetAlertTypeBreezeTemplateModel(bag.Issue);
            model.TheBag = bag;

            if (bag != null && bag.EnquiryMailbox != null && bag.EnquiryMailbox.Options != null)
            {
                model.NewUserAdded = bag.EnquiryMailbox.Options.UserAdded;
                model.NewUserName = bag.EnquiryMailbox.Options.NewUserName;
                model.NewUserPassword = bag.EnquiryMailbox.Options.NewUserPassword;
            }

            return model;
        }

        /// <summary>
        /// Fills links, originator fields, a bag holding only the issue, and a close-ticket URL.
        /// </summary>
        public AlertTypeBreezeTemplateModel GetAlertTypeBreezeTemplateModel(IssueDto issue)
        {
            var model = new AlertTypeBreezeTemplateModel();
            model.LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", GetIssueUrl(issue), "View", issue.IssueKey);
            model.GeminiUrl = GeminiUrl;
            model.TheItem = issue;

            if (issue.OriginatorData == null)
            {
                model.OriginatorName = string.Empty;
                model.OriginatorEmail = string.Empty;
            }
            else
            {
                // OriginatorData is read as pipe-separated text with the address last. "a|b|c@d"
                // becomes "a|b|" after the address is removed, then "a|b" after TrimEnd.
                var temp = issue.OriginatorData.Split('|');

                if (temp.Length > 1)
                {
                    var mail = temp.Last();
                    var name = issue.OriginatorData.Replace(mail, "").TrimEnd('|');

                    model.OriginatorName = name;
                    model.OriginatorEmail = mail;
                }
                else
                {
                    // With no pipe, the one value serves as both name and email.
                    model.OriginatorName = temp[0];
                    model.OriginatorEmail = temp[0];
                }
            }

            model.TheBag = new ProcessBag() { Issue = issue };

            // The link's data is the URL-encoded encryption of a new GUID, "+", and the issue id,
            // under a key made from SecretsHelper.EncryptionKey plus a fixed suffix. The GUID
            // makes each link differ even for the same issue.
            model.CloseTicketUrl = GeminiUrl + "apps/breeze/close-ticket/apply?data=" + HtmlHelper.UrlEncode(SecretsHelper.Encrypt(Guid.NewGuid() + "+" + issue.Entity.Id, SecretsHelper.EncryptionKey + "breeze_$"));

            return model;
        }

        /// <summary>
        /// Renders either the subject or the body template against the model through
        /// RazorCacheManager, naming the template by its AlertType.
        /// </summary>
        public string GenerateHtml(AlertTemplate template, AlertTypeBaseTemplateModel model, bool subject)
        {
            StringBuilder sb = new StringBuilder(500);

            sb.AppendFormat("@model {0}", model.GetType());
            sb.AppendLine(Environment.NewLine);

            if (subject)
                sb.Append(template.Options.Subject);
            else
                sb.Append(template.Content);

            string content = RazorCacheManager.Instance.Generate(null, template.AlertType.ToString(), subject ? template.Options.Subject : template.Content, model, null, true);

            return content;
        }

        /// <summary>
        /// Writes a node as &lt;li&gt; with a setValue link carrying FullName and showing Name. Its
        /// children, found by ParentName, go in a nested &lt;ul&gt;. Children with their own
        /// children recurse; leaves are written inline.
        /// </summary>
        private static string WriteMenu(List<Node> nodes, Node node)
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("<li><a href=\"javascript:setValue('{0}');\">{1}</a>", node.FullName, node.Name));

            var childern = nodes.Where(p => p.ParentName == node.Name).ToList();

            if (childern.Count() > 0)
            {
                sb.Append("<ul>");

                foreach (var n in childern)
                {
                    if (nodes.Count(x => x.ParentName == n.Name) > 0)
                        sb.Append(WriteMenu(nodes, n));
                    else
                        sb.Append(string.Format("<li><a href=\"javascript:setValue('{1}');\">{0}</a></li>", n.Name, n.FullName));
                }
                sb.Append("</ul>");
            }

            sb.Append("</li>");

            return sb.ToString();
        }

        /// <summary>
        /// Case-sensitive match; null or any unknown text gives Auto.
        /// </summary>
        public static SmtpSslMode GetSSLMode(string mode)
        {
            switch (mode)
            {
                case "Auto": return SmtpSslMode.Auto;
                case "Ssl2": return SmtpSslMode.Ssl2;
                case "Ssl3": return SmtpSslMode.Ssl3;
                case "Tls1": return SmtpSslMode.Tls1;
                case "Tls11": return SmtpSslMode.Tls11;
                case "Tls12": return SmtpSslMode.Tls12;
                case "TlsAuto": return SmtpSslMode.TlsAuto;
                default: return SmtpSslMode.Auto;
            }
        }

        /// <summary>
        /// Case-sensitive match, so only "NTLM" maps to Ntlm; null or any unknown text gives None.
        /// </summary>
        public static SmtpAuthenticationMode GetAuthMode(string mode)
        {
            switch (mode)
            {
                case "None": return SmtpAuthenticationMode.None;
                case "Auto": return SmtpAuthenticationMode.Auto;
                case "NTLM": return SmtpAuthenticationMode.Ntlm;
                case "OAuth2": return SmtpAuthenticationMode.OAuth2;
                default: return SmtpAuthenticationMode.None;
            }
        }

        /// <summary>
        /// Enum.Parse is case-sensitive and also accepts numeric strings, even ones matching no
        /// member. Null or unknown names throw and fall back to Default.
        /// </summary>
        public static SmtpEncodingType GetEncoding(string encoding)
        {
            try
            {
                return (SmtpEncodingType)Enum.Parse(typeof(SmtpEncodingType), encoding);
            }
            catch
            {
                return SmtpEncodingType.Default;
            }
        }

        /// <summary>
        /// Connects to the IMAP mailbox as the mailbox processor does and lists its folders, one
        /// full name a line, for the mailbox editor to pick the folder to read.
        /// </summary>
        public static string GetImapFolders(EnquiryMailbox mailbox, string baseUrl)
        {
            var processor = new Solvalix.Gemini.Business.Breeze.EnquiryMailboxProcessor(baseUrl, Unity.UnityContainerExtensions.Resolve<IEnquiryMailboxRepository>(GeminiApp.Container));
            var imap = processor.GetImap();

            // Connect runs before the try, so a failed connect reaches the caller without a
            // Disconnect. Once connected, finally disconnects even if the download throws.
            processor.Connect(ref imap, mailbox);

            try
            {
                return string.Join(Environment.NewLine, imap.DownloadFolders());
            }
            finally
            {
                imap.Disconnect();
            }
        }

        /// <summary>
        /// Connects to the mailbox and logs in as the mailbox processor does, then disconnects:
        /// true with a success text, or false with the error.
        /// </summary>
        public static bool Test(EnquiryMailbox mailbox, out string message)
        {
            var processor = new Solvalix.Gemini.Business.Breeze.EnquiryMailboxProcessor(GeminiApp.Config.Url, Unity.UnityContainerExtensions.Resolve<IEnquiryMailboxRepository>(GeminiApp.Container));

            // Exchange is tested by the processor, which sets message itself; its exceptions are
            // not caught here.
            if (mailbox.Mode == MailboxMode.Exchange)
            {
                return processor.TestExchange(mailbox, out message);
            }

            try
            {
                // Any mode other than POP3 is tried as IMAP.
                if (mailbox.Mode == MailboxMode.POP3)
                {
                    var pop = processor.GetPop3();
                    processor.Connect(ref pop, mailbox);
                    pop.Disconnect();
                }
                else
                {
                    var imap = processor.GetImap();
                    processor.Connect(ref imap, mailbox);
                    imap.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Joins outer and inner messages with " / ".
                message = ex.InnerException != null ? ex.Message + " / " + ex.InnerException.Message : ex.Message;
                return false;
            }

            message = "Connected OK";
            return true;
        }
    }
}
