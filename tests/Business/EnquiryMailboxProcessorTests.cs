/*
 * Checks the enquiry reader against a real mailbox. Each test sends a message with a unique
 * subject to mailtest over SMTP and waits for it to be delivered. It then runs
 * EnquiryMailboxProcessor.Process on a mailbox set up for POP3 or IMAP and picks out the enquiry
 * whose stored subject matches. Because the subject is unique, tests that share the mailbox, and
 * any mail left over from earlier runs, do not disturb each other. The failing cases check that
 * Process gives back no enquiries and writes something to its log, rather than throwing.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Business.Breeze;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Mailer;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Business
{
    /// <summary>
    /// 010's EnquiryMailboxProcessor reads the local dovecot mailbox (scripts/mail-setup: mailtest/mailtest, POP3 on
    /// 1110, IMAP on 1143) through the MailBee stand-in and turns a message into an e-mail enquiry, as the poller does
    /// before it posts the enquiry to api/breeze/enquiry.
    /// </summary>
    public class EnquiryMailboxProcessorTests
    {
        /// <summary>
        /// The project id 7 and alert template id 3 are arbitrary values that the POP3 test expects
        /// to see copied onto the enquiry. The password goes through Encrypt with the same key the
        /// processor decrypts with, so passing "wrong" makes only the sign-in fail.
        /// </summary>
        private static EnquiryMailbox Mailbox(MailboxMode mode, int port, string password = "mailtest")
        {
            // The mailbox editor stores the password encrypted; the processor decrypts it.
            return new EnquiryMailbox("Local " + mode)
            {
                Mode = mode, Server = "127.0.0.1", ServerPort = port, Username = "mailtest", ImapFolder = "INBOX",
                Password = SecretsHelper.Encrypt(password, SecretsHelper.EncryptionKey), ProjectId = 7, AlertTemplateId = 3
            };
        }

        /// <summary>Sends a message with a subject of its own to mailtest and waits until it is delivered.</summary>
        private static string Deliver()
        {
            // The GUID in "N" form makes the subject unique, so the message can be found among all
            // others in the mailbox.
            var subject = "Enquiry " + Guid.NewGuid().ToString("N");
            // Port 2525 is the local SMTP server with no authentication. The From address set here
            // is the one the POP3 test later reads back as FromEmail.
            var config = new GeminiConfiguration { SMTPServer = "127.0.0.1", SMTPServerPort = "2525", SMTPAuthenticationMode = "None", SMTPFromEmailAddress = "customer@localhost", SMTPFromDisplayName = "A Customer" };
            string log;
            // The send log is the assertion's message, so a failed send shows why.
            Assert.True(EmailHelper.Send(config, subject, "<p>My printer is out of paper.</p>", "mailtest@localhost", "Help Desk", true, out log), log);
            Assert.NotNull(WaitForMail(subject));
            return subject;
        }

        private static Enquiry Read(EnquiryMailbox mailbox, string subject)
        {
            var log = string.Empty;
            // Each call builds a new processor and passes a new empty set. The log is a ref string
            // that Process appends to, and it is shown if no matching enquiry is found.
            var read = new EnquiryMailboxProcessor("http://127.0.0.1/", null).Process(mailbox, new HashSet<string>(), ref log);

            // Process returns every enquiry it read, so the one for this test is chosen by
            // decoding each enquiry's JSON data and comparing the subject line.
            var enquiry = read.Key.Find(e => e.EnquiryData.FromJson<EmailEnquiryData>().SubjectLine == subject);
            Assert.True(enquiry != null, "The message was not read: " + log);
            // Process must return the second list with exactly one entry for each enquiry.
            Assert.Equal(read.Key.Count, read.Value.Count);
            return enquiry;
        }

        [Fact]
        public void A_delivered_message_is_read_over_pop3_as_an_email_enquiry_of_the_mailbox_project()
        {
            var subject = Deliver();

            // 1110 is the POP3 port of the local mail server.
            var enquiry = Read(Mailbox(MailboxMode.POP3, 1110), subject);

            var email = enquiry.EnquiryData.FromJson<EmailEnquiryData>();
            Assert.Equal(EnquirySource.Email, enquiry.Source);
            Assert.Equal(7, enquiry.ProjectId);
            Assert.Equal(3, enquiry.AlertTemplateId);
            Assert.Equal("customer@localhost", email.FromEmail);
            Assert.Equal("mailtest@localhost", email.ToEmail);
            Assert.Contains("My printer is out of paper.", email.Body);
        }

        [Fact]
        public void A_delivered_message_is_read_over_imap()
        {
            var subject = Deliver();

            // 1143 is the IMAP port.
            var enquiry = Read(Mailbox(MailboxMode.IMAP, 1143), subject);

            Assert.Contains("My printer is out of paper.", enquiry.EnquiryData.FromJson<EmailEnquiryData>().Body);
            // An enquiry read over IMAP must carry a non-empty RawId.
            Assert.False(string.IsNullOrEmpty(enquiry.RawId));
        }

        [Fact]
        public void A_message_without_a_sender_is_read_with_an_empty_address_and_stops_no_other()
        {
            // Delivered with an envelope sender but no From header (the site never sends one like it).
            var anonymous = "No sender " + Guid.NewGuid().ToString("N");
            // MimeKit is used directly here because EmailHelper.Send always sets a From header.
            var message = new MimeKit.MimeMessage { Subject = anonymous, Body = new MimeKit.TextPart("plain") { Text = "Who am I?" } };
            message.To.Add(new MimeKit.MailboxAddress("Help Desk", "mailtest@localhost"));
            using (var smtp = new MailKit.Net.Smtp.SmtpClient())
            {
                smtp.Connect("127.0.0.1", 2525, MailKit.Security.SecureSocketOptions.None);
                // Passing the sender and recipient explicitly sets the SMTP envelope, so the
                // message is delivered even though it has no From header.
                smtp.Send(message, new MimeKit.MailboxAddress("", "bounce@localhost"), new[] { new MimeKit.MailboxAddress("", "mailtest@localhost") });
                smtp.Disconnect(true);
            }
            Assert.NotNull(WaitForMail(anonymous));
            // This ordinary message arrives after the one with no sender, so finding it shows that
            // reading went on past the message with no sender.
            var subject = Deliver();

            Read(Mailbox(MailboxMode.POP3, 1110), subject);
            // A message with no From header becomes an enquiry whose FromEmail is an empty string,
            // not null.
            Assert.Equal(string.Empty, Read(Mailbox(MailboxMode.POP3, 1110), anonymous).EnquiryData.FromJson<EmailEnquiryData>().FromEmail);
        }

        [Fact]
        public void An_imap_mailbox_set_to_tls_reads_nothing_from_a_server_without_starttls()
        {
            // The local dovecot offers no TLS, so the mailbox must not sign in over the plain connection.
            Deliver();
            var mailbox = Mailbox(MailboxMode.IMAP, 1143);
            // UseSsl together with SslMode "Tls12" asks for TLS. The server cannot provide it, so
            // the connection must fail before sign-in.
            mailbox.UseSsl = true;
            mailbox.SslMode = "Tls12";
            var log = string.Empty;
            var read = new EnquiryMailboxProcessor("http://127.0.0.1/", null).Process(mailbox, new HashSet<string>(), ref log);

            // Nothing is read, although a message was delivered just before.
            Assert.Empty(read.Key);
            Assert.NotEqual(string.Empty, log.Trim());
        }

        [Fact]
        public void A_wrong_password_reads_nothing_and_logs_the_refusal()
        {
            var log = string.Empty;
            var read = new EnquiryMailboxProcessor("http://127.0.0.1/", null).Process(Mailbox(MailboxMode.POP3, 1110, "wrong"), new HashSet<string>(), ref log);

            // A refused sign-in still returns normally, with an empty first list.
            Assert.Empty(read.Key);
            Assert.NotEqual(string.Empty, log.Trim());
        }
    }
}
