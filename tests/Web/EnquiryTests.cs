/*
 * Integration tests that run enquiries through EnquiryManager.Process against the test database
 * and a local mail server, then check the returned ProcessBag and the stored rows. Most tests
 * create a project, plus the template, SMTP server and mailbox they need, and remove them in a
 * finally block. The constructor prepares shared application state before each test, and Dispose
 * closes the session afterwards. Manager builds each manager with the administrator's permissions.
 * Email builds an enquiry in memory, while Received sends a real message over SMTP and reads it
 * back over POP3.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Data.Users;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Breeze;
using Solvalix.Gemini.Infrastructure.Managers;
using Unity;
using Xunit;
using static Gemini.Tests.Site.SiteClient;

namespace Gemini.Tests.Web
{
    /// <summary>
    /// E-mail in behind the licence check: api/breeze/enquiry answers 403 in the free edition, so the enquiry goes to
    /// 007's EnquiryManager.Process as EnquiryController.Post hands it on, on gemini_test, with a mailbox whose
    /// acknowledgement template is the shipped App_Data/notifications/BreezeReply.html and whose SMTP server is the
    /// local one (scripts/mail-setup).
    /// </summary>
    public class EnquiryTests : IDisposable
    {
        /// <summary>
        /// Shared application context: tests use its repositories directly, and Manager passes it
        /// to every manager it builds.
        /// </summary>
        private readonly IGeminiContext _context;
        /// <summary>
        /// User id 1, whose user context each Manager call rebuilds; the created projects also use
        /// 1 as LeadId.
        /// </summary>
        private readonly User _admin;

        /// <summary>
        /// xUnit creates a new instance for every test, so this setup runs once per test.
        /// </summary>
        public EnquiryTests()
        {
            var container = Site.Container;
            // Loads GeminiApp.Config from the container's configuration before anything reads it,
            // such as HelpDeskModeGroup in Manager.
            GeminiApp.RefreshConfig(container.Resolve<IConfiguration>().Get());
            // Application_Start builds the app manager, whose first build reads a named connection string that the
            // tests' inline one lacks; after that throw the instance (with no apps) is in place for Process.
            try { var apps = AppManager.Instance; } catch (Exception) { }
            // The site's App_Data/expletive.xml is empty; its reader builds the path with backslashes that only the
            // site's MONO_IOMAP resolves, so the tests give the cache the same empty list.
            GeminiApp.Cache().Expletives.ExpletivesAdd(new List<string>());
            _context = GeminiApp.GeminiContext();
            _admin = new UserRepository().Get(1);
        }

        public void Dispose()
        {
            // xUnit calls Dispose when the instance's test ends, so each test's session is closed
            // before the next one starts.
            new SessionManager().CloseSession();
        }

        /// <summary>
        /// A manager of the signed-in administrator, built as BaseApiController builds the request's managers.
        /// </summary>
        private T Manager<T>() where T : BaseManager
        {
            var cache = GeminiApp.Cache();
            // A fresh user context on every call, so no state carries over between managers built
            // in one test.
            var user = GeminiApp.BuildUserContext(_admin);
            // There is no request to supply a URL here, so the user context gets the local host by
            // hand.
            user.Url = "http://127.0.0.1/";
            var meta = new MetaManager(cache, user, _context);
            // Permissions are built from every type, permission set and organization the meta
            // manager reads, plus the configured help-desk mode group; the two trailing flags are
            // passed as fixed values.
            user.PermissionsManager = new PermissionsManager(user.User, meta.TypeGetAll(), new PermissionSetManager(meta).GetAll(), new OrganizationManager(meta).GetAll(), GeminiApp.Config.HelpDeskModeGroup, false, true);
            // The manager types used here are created through a constructor taking cache, user
            // context and context; a type without one makes Activator throw
            // MissingMethodException.
            return (T)Activator.CreateInstance(typeof(T), cache, user, _context);
        }

        private static string Notification(string type)
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "Solvalix.Gemini"))) folder = folder.Parent;
            // For example, "BreezeReply" reads
            // Solvalix.Gemini/App_Data/notifications/BreezeReply.html.
            return File.ReadAllText(Path.Combine(folder.FullName, "Solvalix.Gemini", "App_Data", "notifications", type + ".html"));
        }

        private static Enquiry Email(EnquiryMailbox mailbox, string subject, string body)
        {
            // As EnquiryMailboxProcessor makes it from a message of the mailbox.
            return new Enquiry
            {
                Source = EnquirySource.Email, ProjectId = mailbox.ProjectId, AlertTemplateId = mailbox.AlertTemplateId, EnquiryMailbox = mailbox,
                RawId = "<" + Guid.NewGuid().ToString("N") + "@localhost>", Received = DateTime.UtcNow,
                EnquiryData = new EmailEnquiryData { FromEmail = "mailtest@localhost", FromName = "Mail Test", ToEmail = "helpdesk@localhost", SubjectLine = subject, Body = body }.ToJson()
            };
        }

        [Fact]
        public void An_enquiry_makes_an_item_and_is_acknowledged_and_a_reply_naming_its_key_comments_on_it()
        {
            // Next's upper bound is exclusive, so the code runs from EQ1000 to EQ9998.
            var code = "EQ" + new Random().Next(1000, 9999);
            // A 32-character hex marker makes names and subjects unique to this run, so
            // WaitForMail and the assertions match only this test's mail.
            var marker = Guid.NewGuid().ToString("N");
            var admin = Manager<ProjectManager>();
            var project = admin.Create(new Project { Code = code, Name = "Enquiries " + code, TemplateId = 1, LeadId = 1 });
            var template = GeminiApp.Container.Resolve<IAlertTemplates>().Create(new AlertTemplate("Acknowledgement " + marker) { AlertType = AlertTemplateType.BreezeReply, Content = Notification("BreezeReply") });
            // Unauthenticated SMTP on port 2525, with the password stored as the encryption of an
            // empty string.
            var smtp = _context.EnquirySmtpServers.Create(new EnquirySmtpServer("Local " + marker) { Server = "127.0.0.1", ServerPort = 2525, AuthMode = SmtpAuthenticationMode.None, Username = "", Password = SecretsHelper.Encrypt("", SecretsHelper.EncryptionKey) });
            var mailbox = _context.EnquiryMailboxes.Create(new EnquiryMailbox("Help desk " + marker) { Mode = MailboxMode.POP3, EmailAddress = "helpdesk@localhost", ProjectId = project.Entity.Id, AlertTemplateId = template.Id, SmtpServerId = smtp.Id });
            // Drops the cached projects so the managers built below can see the new project.
            GeminiApp.Cache().Projects.Invalidate();
            // Declared outside the try so the finally block can delete any enquiries already
            // stored when an assertion fails.
            ProcessBag first = null, second = null;
            try
            {
                first = Manager<EnquiryManager>().Process(Email(mailbox, "Printer " + marker, "<p>The printer is out of paper.</p>"));

                Assert.False(first.Abort, string.Join("; ", first.Message));
                // A null Comment shows that a first message creates an item rather than commenting
                // on one.
                Assert.Null(first.Comment);
                Assert.Equal(project.Entity.Id, first.Issue.Entity.ProjectId);
                Assert.Equal("Printer " + marker, first.Issue.Title);
                Assert.Equal(IssueOriginatorType.Email, first.Issue.Entity.OriginatorType);
                // The stored enquiry row is linked to the item it created.
                Assert.Equal(first.Issue.Entity.Id, _context.Enquiries.Get(first.Enquiry.Id).IssueId);

                // The acknowledgement goes from the mailbox's address to the sender, in the template's words.
                var acknowledgement = WaitForMail("[" + first.Issue.IssueKey + "] - Printer " + marker);
                Assert.NotNull(acknowledgement);
                Assert.Contains("From: Help desk " + marker + " <helpdesk@localhost>", acknowledgement);
                Assert.Contains("Your message has been logged as <b>" + first.Issue.IssueKey + "</b>", acknowledgement);

                // The bracketed item key in the subject is what ties this reply to the first item.
                second = Manager<EnquiryManager>().Process(Email(mailbox, "RE: [" + first.Issue.IssueKey + "] Printer " + marker, "<p>It works again.</p>"));

                Assert.False(second.Abort, string.Join("; ", second.Message));
                Assert.Equal(first.Issue.Entity.Id, second.Issue.Entity.Id);
                Assert.Equal(first.Issue.Entity.Id, second.Comment.Entity.IssueId);
                Assert.Contains("It works again.", second.Comment.Entity.Comment);
                // The stored reply records the key as found in the subject, brackets included.
                Assert.Equal("[" + first.Issue.IssueKey + "]", _context.Enquiries.Get(second.Enquiry.Id).IssueKey);
            }
            finally
            {
                if (first != null && first.Enquiry != null) _context.Enquiries.Delete(first.Enquiry.Id);
                if (second != null && second.Enquiry != null) _context.Enquiries.Delete(second.Enquiry.Id);
                // The mailbox is deleted before the SMTP server, template and project it refers to
                // by id.
                _context.EnquiryMailboxes.Delete(mailbox.Id);
                _context.EnquirySmtpServers.Delete(smtp.Id);
                GeminiApp.Container.Resolve<IAlertTemplates>().Delete(template.Id);
                Manager<ProjectManager>().Delete(project.Entity.Id);
            }
        }

        /// <summary>Sends a message to the local mailbox and reads it back through EnquiryMailboxProcessor (POP3), as the poller does.</summary>
        private static Enquiry Received(EnquiryMailbox mailbox, string subject, string inReplyTo = null)
        {
            // The body "Sent for <subject>" is the text later expected in the item's description
            // or comment.
            var message = new MimeKit.MimeMessage { Subject = subject, Body = new MimeKit.TextPart("plain") { Text = "Sent for " + subject } };
            message.From.Add(new MimeKit.MailboxAddress("Mail Test", "mailtest@localhost"));
            // Addressed to mailtest@localhost, the account the POP3 read below logs into, so the
            // message lands where the processor reads.
            message.To.Add(new MimeKit.MailboxAddress("Help Desk", "mailtest@localhost"));
            // A reply carries the earlier message's RawId as In-Reply-To, which Process uses to
            // find the stored enquiry.
            if (inReplyTo != null) message.InReplyTo = inReplyTo.Trim('<', '>');
            using (var smtp = new MailKit.Net.Smtp.SmtpClient())
            {
                // Plain connection without TLS to the local SMTP server.
                smtp.Connect("127.0.0.1", 2525, MailKit.Security.SecureSocketOptions.None);
                smtp.Send(message);
                smtp.Disconnect(true);
            }
            // Waits until the message has been delivered before polling, so the POP3 read does not
            // run ahead of delivery.
            Assert.NotNull(WaitForMail(subject));

            var log = string.Empty;
            // An empty set of known ids is passed, and log collects the processor's output, which
            // is shown if no enquiry matches.
            var read = new Solvalix.Gemini.Business.Breeze.EnquiryMailboxProcessor("http://127.0.0.1/", null).Process(mailbox, new HashSet<string>(), ref log);
            // Picks this message by subject because the mailbox may hold other messages.
            var enquiry = read.Key.Find(e => e.EnquiryData.FromJson<EmailEnquiryData>().SubjectLine == subject);
            Assert.True(enquiry != null, log);
            // Attaches the mailbox, as Email does for enquiries built in memory.
            enquiry.EnquiryMailbox = mailbox;
            return enquiry;
        }

        [Fact]
        public void A_reply_read_from_the_mailbox_joins_the_item_of_the_message_it_answers()
        {
            var code = "EQ" + new Random().Next(1000, 9999);
            var marker = Guid.NewGuid().ToString("N");
            var project = Manager<ProjectManager>().Create(new Project { Code = code, Name = "Enquiries " + code, TemplateId = 1, LeadId = 1 });
            // Unlike the first test, this mailbox has no alert template or SMTP server, and it
            // reads over POP3 on port 1110.
            var mailbox = _context.EnquiryMailboxes.Create(new EnquiryMailbox("Help desk " + marker)
            {
                Mode = MailboxMode.POP3, Server = "127.0.0.1", ServerPort = 1110, Username = "mailtest", Password = SecretsHelper.Encrypt("mailtest", SecretsHelper.EncryptionKey),
                EmailAddress = "helpdesk@localhost", ProjectId = project.Entity.Id
            });
            GeminiApp.Cache().Projects.Invalidate();
            ProcessBag first = null, reply = null;
            try
            {
                var question = Received(mailbox, "Scanner " + marker);
                first = Manager<EnquiryManager>().Process(question);
                Assert.False(first.Abort, string.Join("; ", first.Message));
                Assert.Equal("Scanner " + marker, first.Issue.Title);
                // The plain-text body becomes the item's description.
                Assert.Contains("Sent for Scanner " + marker, first.Issue.Entity.Description);

                // No key in the subject: the reply is joined by its In-Reply-To header to the stored enquiry.
                reply = Manager<EnquiryManager>().Process(Received(mailbox, "Re: Scanner " + marker, question.RawId));

                Assert.False(reply.Abort, string.Join("; ", reply.Message));
                // The reply becomes a comment on the first item, not a new item.
                Assert.Equal(first.Issue.Entity.Id, reply.Comment.Entity.IssueId);
                Assert.Contains("Sent for Re: Scanner " + marker, reply.Comment.Entity.Comment);
            }
            finally
            {
                if (first != null && first.Enquiry != null) _context.Enquiries.Delete(first.Enquiry.Id);
                if (reply != null && reply.Enquiry != null) _context.Enquiries.Delete(reply.Enquiry.Id);
                _context.EnquiryMailboxes.Delete(mailbox.Id);
                Manager<ProjectManager>().Delete(project.Entity.Id);
            }
        }

        [Fact]
        public void A_phone_enquiry_naming_an_item_key_comments_on_that_item()
        {
            var code = "EQ" + new Random().Next(1000, 9999);
            var project = Manager<ProjectManager>().Create(new Project { Code = code, Name = "Enquiries " + code, TemplateId = 1, LeadId = 1 });
            var item = Manager<IssueManager>().Create(new Issue { ProjectId = project.Entity.Id, Title = "Phone line" }, false);
            GeminiApp.Cache().Projects.Invalidate();
            ProcessBag bag = null;
            try
            {
                // A phone enquiry has no mailbox; the bracketed key in its title selects the item.
                bag = Manager<EnquiryManager>().Process(new Enquiry
                {
                    Source = EnquirySource.Phone, ProjectId = project.Entity.Id, Received = DateTime.UtcNow,
                    EnquiryData = new PhoneEnquiryData { Title = "[" + item.IssueKey + "] Call back", Description = "Called about the line." }.ToJson()
                });

                Assert.False(bag.Abort, string.Join("; ", bag.Message));
                Assert.Equal(item.Entity.Id, bag.Comment.Entity.IssueId);
                var comments = _context.IssueComments.GetAll(item.Entity.Id);
                // The item was created without comments, so exactly one comment means the enquiry
                // added it.
                Assert.Single(comments);
                Assert.Equal("Called about the line.", comments[0].Comment);
            }
            finally
            {
                if (bag != null && bag.Enquiry != null) _context.Enquiries.Delete(bag.Enquiry.Id);
                Manager<ProjectManager>().Delete(project.Entity.Id);
            }
        }

        [Fact]
        public void An_enquiry_with_no_project_and_no_item_key_is_refused()
        {
            // A mailbox built in memory with no project id leaves the enquiry with no project, and
            // the subject names no item key.
            var bag = Manager<EnquiryManager>().Process(Email(new EnquiryMailbox("No project"), "Question " + Guid.NewGuid().ToString("N"), "<p>Hello</p>"));
            try
            {
                Assert.True(bag.Abort);
                Assert.Contains("Project not set", bag.Message);
                Assert.Null(bag.Issue);
            }
            finally
            {
                // The refused enquiry is still stored, so it is deleted like the others.
                _context.Enquiries.Delete(bag.Enquiry.Id);
            }
        }
    }
}
