/*
 * Sends real mail through EmailHelper to the local SMTP server and reads the mbox file it delivers
 * to, to check headers and inline parts. Each subject is unique, so one message can be found in a
 * shared file. Other tests check that a send failure is returned as false with an error in the
 * log, and that AlertsTemplateHelper renders alerts both from its built-in templates and from a
 * stored one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Mailer;
using Xunit;

namespace Gemini.Tests.Mailer
{
    /// <summary>
    /// 013 sends through the MailBee stand-in to the local SMTP server that scripts/mail-setup starts
    /// (127.0.0.1:2525, delivering to /var/mail/mailtest).
    /// </summary>
    public class EmailHelperTests
    {
        private const string Mailbox = "/var/mail/mailtest";

        private static GeminiConfiguration Config(string port)
        {
            return new GeminiConfiguration
            {
                SMTPServer = "127.0.0.1",
                SMTPServerPort = port,
                SMTPAuthenticationMode = "None",
                SMTPFromEmailAddress = "gemini@localhost",
                SMTPFromDisplayName = "Gemini"
            };
        }

        private static string WaitForMail(string marker)
        {
            // Up to 50 checks 200 ms apart, about 10 seconds in all, before giving up with null.
            for (var i = 0; i < 50; i++)
            {
                if (File.Exists(Mailbox))
                {
                    var text = File.ReadAllText(Mailbox);
                    var at = text.IndexOf(marker, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        // In mbox, each message starts with a "From " line. Searching back from
                        // the marker finds the start of its message. The first message has no
                        // newline before it, so its start falls back to 0. The result runs to the
                        // end of the file.
                        var start = text.LastIndexOf("\nFrom ", at, StringComparison.Ordinal);
                        return text.Substring(start < 0 ? 0 : start);
                    }
                }
                Thread.Sleep(200);
            }
            return null;
        }

        [Fact]
        public void Send_delivers_an_html_message_with_its_data_uri_image_inline()
        {
            var subject = "Gemini test " + Guid.NewGuid().ToString("N");
            // The body contains an image given as a data URI.
            var body = "<p>Hello</p><img alt=\"x\" src=\"data:image/png;base64,iVBORw0KGgo=\">";

            string log;
            var sent = EmailHelper.Send(Config("2525"), subject, body, "mailtest@localhost", "Mail Test", true, out log);

            Assert.True(sent, log);
            var message = WaitForMail(subject);
            Assert.NotNull(message);
            Assert.Contains("To: Mail Test <mailtest@localhost>", message);
            // The data URI image is sent as an inline part with content id geminiPic1.
            Assert.Contains("Content-Id: <geminiPic1>", message);
        }

        [Fact]
        public void Send_to_a_closed_port_returns_false_with_the_error_in_the_log()
        {
            string log;
            // Port 1 has no listener. Send returns false with the error in the log instead of
            // throwing.
            var sent = EmailHelper.Send(Config("1"), "Not sent", "body", "mailtest@localhost", "Mail Test", false, out log);

            Assert.False(sent);
            Assert.NotEqual(string.Empty, log.Trim());
        }

        [Fact]
        public void A_password_reset_with_no_stored_template_renders_the_reset_link()
        {
            // As the site's password reminder does when no reset template is stored.
            var helper = new AlertsTemplateHelper(new List<AlertTemplate>(), "http://localhost/", (List<LanguageDto>)null);
            var template = helper.FindTemplateForProject(AlertTemplateType.ResetPassword, 1, 1);

            var body = helper.GenerateHtml(template, new AlertTypePasswordResetModel { ResetUrl = "http://localhost/account/password/reset?z=abc" }, false);

            // The reset URL from the model must appear in the rendered body.
            Assert.Contains("http://localhost/account/password/reset?z=abc", body);
        }

        [Fact]
        public void A_watches_alert_counts_and_lists_the_changed_item()
        {
            var helper = new AlertsTemplateHelper(new List<AlertTemplate>(), "http://localhost/", (List<LanguageDto>)null);
            var issue = new IssueDto();
            issue.Entity.Id = 7;

            // The built-in watches template counts the single item passed, giving "You have 1
            // changes".
            Assert.Contains("You have 1 changes", helper.Build(AlertTemplateType.Watches, issue, new UserDto()).Value);
            // A stored template is Razor markup over the watches model. ItemUrl joins the base URL
            // with the item's path, which ends in its id, 7.
            var shipped = new AlertTemplate { AlertType = AlertTemplateType.Watches, Content = "@Model.ChangeCount @foreach (var item in Model.TheItemsUpdated) { @Model.ItemUrl(item) }" };
            Assert.Contains("1 http://localhost/workspace/0/item/7", helper.Build(shipped, issue, new UserDto()).Value);
        }
    }
}
