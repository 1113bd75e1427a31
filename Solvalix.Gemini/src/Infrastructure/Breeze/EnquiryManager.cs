/*
 * Turns one incoming enquiry into a new issue or a comment on an existing one, and also offers
 * thin lookup and update wrappers over the stored enquiries. Process picks a source-specific
 * manager and runs the pre-process plugins, which can abort. It then saves the enquiry and either
 * adds a comment inside a session transaction or creates a new issue. For new issues it may send
 * an acknowledgement email. It runs the post-process plugins on a fresh bag and saves whatever
 * issue or comment they return, falling back to the ones it built itself. Messages from both
 * stages are merged into the bag it returns.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Infrastructure.Apps;
using Unity;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public class EnquiryManager : BaseManager
    {
        /// <summary>
        /// Built in the constructor from the same cache and contexts as this manager; used to load,
        /// update and save the issues and comments that Process produces.
        /// </summary>
        private IssueManager _issueManager { get; set; }

        /// <summary>
        /// Reuses the cache, user context and data context of an existing manager.
        /// </summary>
        public EnquiryManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public EnquiryManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext)
        {
            _issueManager = new IssueManager(cache, userContext, geminiContext);
        }
        /// <summary>
        /// The steps run in a fixed order: mailbox marker, pre-process, save, comment or issue,
        /// acknowledgement, post-process, then final updates. An abort in either plugin stage
        /// returns early, and later stages read fields that earlier stages set on the bag.
        /// </summary>
        public ProcessBag Process(Enquiry enquiry)
        {
            BaseEnquiryManager mgr;
            // An unknown source throws here, before the mailbox marker or anything else is
            // written.
            switch (enquiry.Source)
            {
                case EnquirySource.Email: mgr = new EmailEnquiryManager(Cache, UserContext, GeminiContext); break;
                case EnquirySource.SMS: mgr = new SmsEnquiryManager(Cache, UserContext, GeminiContext); break;
                case EnquirySource.Phone: mgr = new PhoneEnquiryManager(Cache, UserContext, GeminiContext); break;
                case EnquirySource.Website: mgr = new WebsiteEnquiryManager(Cache, UserContext, GeminiContext); break;
                default: throw new ApplicationException(string.Format("Unsupported enquiry type: {0}", enquiry.Source));
            }

            // The mailbox's last-message date and id are stored before preprocessing runs, so the
            // marker moves forward even when a plugin later aborts the enquiry. Mailboxes without
            // a positive id are skipped.
            if ( !ReferenceEquals(enquiry.EnquiryMailbox,null) && enquiry.EnquiryMailbox.Id > 0)
            {
                enquiry.EnquiryMailbox.LastMessageDate = enquiry.Received;
                enquiry.EnquiryMailbox.LastMessageId = enquiry.RawId;
                GeminiContext.EnquiryMailboxes.UpdateLastMessage(enquiry.EnquiryMailbox);
            }

            // Preprocessors: add items that should be run first
            var intialPlugins = Solvalix.Gemini.Infrastructure.Apps.AppManager.Instance.GetBreezePreProcessPlugins();
            var postProcessPlugins = AppManager.Instance.GetBreezePostProcessPlugins();
            // adding template manager for timing issue with other plugins executing prior to templating
            postProcessPlugins.Add(new EnquiryPostProcess());
            // The built-in pre-process and post-process steps are appended after the plugins
            // returned by AppManager.
            intialPlugins.Add(new EnquiryPreProcess());

            var bag = mgr.PreProcess(enquiry, intialPlugins);

            // An aborted bag is returned before the enquiry is saved, so nothing is persisted for
            // it.
            if (bag.Abort)
                return bag;

            // An id that is negative, or positive but with no matching issue, is cleared together
            // with the key. For example, IssueId 999 with no issue 999 becomes null and "", and
            // the enquiry then goes down the new-issue branch.
            if (bag.Enquiry.IssueId < 0 || (bag.Enquiry.IssueId > 0 && GeminiContext.Issues.Get(bag.Enquiry.IssueId.Value) == null))
            {
                bag.Enquiry.IssueId = null;
                bag.Enquiry.IssueKey = string.Empty;
            }

            // Enquiry Table Key Field is limited to 100 chars - make sure incoming Fields match these limits
            if (bag.Enquiry.IssueKey.Length > 100)
                bag.Enquiry.IssueKey = bag.Enquiry.IssueKey.Substring(0, 100);

            // Later steps work on the enquiry returned by SaveEnquiry, not on the one passed in.
            bag.Enquiry = mgr.SaveEnquiry(bag.Enquiry);

            // Mailbox and queue come from the caller's enquiry, because bag.Enquiry has just been
            // replaced by the saved copy.
            bag.EnquiryMailbox = enquiry.EnquiryMailbox;
            bag.EnquiryQueue = enquiry.EnquiryQueue;

            var sessionMgr = new Solvalix.Foundation.Data.SessionManager();
            var session = sessionMgr.GetSession();

            try
            {
                // The comment branch needs both a key and an id; a key without an id creates a new
                // issue instead.
                if (!string.IsNullOrEmpty(bag.Enquiry.IssueKey) && bag.Enquiry.IssueId.HasValue)
                {
                    // A transaction is started only when none is already active. It is committed
                    // after the comment is generated and the issue is reloaded.
                    if (session.Transaction == null || !session.Transaction.IsActive) session.BeginTransaction();
                    var comment = mgr.GenerateComment(bag.Enquiry);
                    bag.Enquiry.CommentId = comment.Entity.Id;
                    bag.Enquiry.IssueId = comment.Entity.IssueId;
                    bag.Comment = comment;
                    bag.Issue = _issueManager.Get(comment.Entity.IssueId);
                    session.Transaction.Commit();
                }
                else
                {
                    // Reads ProjectId from the caller's enquiry. Without it there is no target for
                    // a new issue, so the bag is aborted after the enquiry has already been saved.
                    if (!enquiry.ProjectId.HasValue) // no issue key found, no default to post to
                    {
                        bag.Abort = true;
                        if (bag.Message == null) bag.Message = new List<string>();
                        bag.Message.Add("Project not set");
                        return bag;
                    }

                    var issue = mgr.GenerateIssue(bag.Enquiry);
                    bag.Enquiry.IssueId = issue.Id;
                    bag.Enquiry.IssueKey = issue.IssueKey;
                    bag.Enquiry.ProjectId = issue.Project.Id;
                    bag.Comment = null;
                    bag.Issue = issue;
                }
            }
            catch (OperationCanceledException ex)
            {
                if (session.Transaction != null && session.Transaction.IsActive)
                {
                    session.Transaction.RollbackSafe();
                    sessionMgr.CloseSession();
                }
                var emaildata = bag.Enquiry.EnquiryData.FromJson<EmailEnquiryData>();
                if (bag.Message == null) bag.Message = new List<string>();
                bag.Message.Add((emaildata != null ? emaildata.SubjectLine + " - " : string.Empty) + ex.Message);
                return bag;
            }

            // The acknowledgement goes out only for newly created issues (no CommentId), and only
            // when the mailbox has both an alert template and an SMTP server.
            if (!ReferenceEquals(bag.EnquiryMailbox, null) && ((!bag.Enquiry.CommentId.HasValue)
               && ((bag.EnquiryMailbox.AlertTemplateId.HasValue && bag.EnquiryMailbox.SmtpServerId.HasValue))))
            {
                var bh = new BreezeHelper(UserContext.Url);

                var alert = GeminiApp.Container.Resolve<IAlertTemplates>().Get(bag.EnquiryMailbox.AlertTemplateId.Value);
                var smtpServer = GeminiContext.EnquirySmtpServers.Get(bag.EnquiryMailbox.SmtpServerId.Value);

                if (alert != null && smtpServer != null)
                {
                    var alertModel = bh.GetAlertTypeBreezeTemplateModel(bag);

                    // Senders on the mailbox's no-reply list get no acknowledgement.
                    bool should = !enquiry.EnquiryMailbox.IsInNoReplyList(alertModel.OriginatorEmail);

                    if (should)
                    {
                        try
                        {
                            var message = bh.GenerateHtml(alert, alertModel, false);
                            // The subject is rendered from the template when the template defines
                            // one. Otherwise it is built from the issue key and title, for example
                            // "[ABC-12] - Printer jam".
                            var subject = alert.Options.Subject.HasValue()
                                ? bh.GenerateHtml(alert, alertModel, true)
                                : string.Format("[{0}] - {1}", alertModel.TheItem.IssueKey, alertModel.TheItem.Title);

                            string fromDisplayName = string.Empty;

                            string fromEmail;

                            // The sender is the mailbox address and name when the mailbox has an
                            // address, otherwise the first recipient of the incoming email. Any
                            // exception falls back to the configured SMTP sender address and
                            // display name.
                            try
                            {
                                if (!ReferenceEquals(bag.Enquiry.EnquiryMailbox, null) && bag.Enquiry.EnquiryMailbox.EmailAddress.HasValue())
                                {
                                    fromEmail = bag.Enquiry.EnquiryMailbox.EmailAddress;
                                    fromDisplayName = bag.Enquiry.EnquiryMailbox.Name;
                                }
                                else
                                {
                                    var data = bag.Enquiry.EnquiryData.FromJson<EmailEnquiryData>();
                                    fromEmail = GetFromEmail(data);
                                }
                            }
                            catch {
                                fromEmail = GeminiApp.Config.SMTPFromEmailAddress;
                                fromDisplayName = GeminiApp.Config.SMTPFromDisplayName;
                            }


                            string ret = "";

                            BreezeHelper.Send(
                            GeminiApp.Config,
                            smtpServer,
                            GeminiApp.Container.Resolve<IEnquirySmtpServerRepository>(),
                            subject,
                            message,
                            fromEmail,
                            fromDisplayName,
                            alertModel.OriginatorEmail,
                            alertModel.OriginatorName,
                            null,
                            null,
                            true,
                            out ret);
                        }
                        catch (Exception ex)
                        {
                            if (bag.Message == null) bag.Message = new List<string>();
                            bag.Message.Add(ex.Message);
                            new LogManager(this).LogError(ex, "Breeze Acknowledge error");
                        }
                    }
                }
            }
            // Post-processing starts from a new bag that holds only the enquiry, so the issue,
            // comment and messages gathered above are merged back below.
            ProcessBag postBag = mgr.PostProcess(bag.Enquiry, postProcessPlugins);

            // An aborted post bag is returned as is, without the issue, comment or messages
            // collected above.
            if (postBag.Abort)
                return postBag;

            // Persists any changes the post-process plugins made to the enquiry.
            postBag.Enquiry = mgr.UpdateEnquiry(postBag.Enquiry);

            IssueDto bagIssue = null;
            IssueCommentDto bagComment = null;

            if (bag.Issue != null)
                bagIssue = bag.Issue;

            if (bag.Comment != null)
                bagComment = bag.Comment;

            // A comment or issue set by a post plugin is saved and its saved form replaces it;
            // otherwise the one built earlier is carried over unchanged.
            if (postBag.Comment != null)
            {
                var post = _issueManager.IssueCommentUpdate(postBag.Comment.Entity);
                postBag.Comment = post;
            }
            else
                postBag.Comment = bagComment;

            if (postBag.Issue != null)
            {
                var post = _issueManager.Update(postBag.Issue.Entity, true);
                postBag.Issue = post;
            }
            else
                postBag.Issue = bagIssue;

            // First-stage messages are added after any messages from post-processing.
            if (bag.Message != null && bag.Message.Count > 0)
            {
                if (postBag.Message == null)
                    postBag.Message = bag.Message;
                else
                    postBag.Message.AddRange(bag.Message);
            }

            return postBag;
        }

        /// <summary>
        /// Takes the first address from a semicolon-separated recipient list, so "a;b" gives "a"
        /// and a single address is returned unchanged.
        /// </summary>
        private string GetFromEmail(EmailEnquiryData data)
        {
            if (data.ToEmail.IndexOf(";") > -1)
            {
                return data.ToEmail.Split(';')[0];
            }
            return data.ToEmail;
        }

        /// <summary>
        /// Passes straight through to the enquiry repository; the lookup, update and delete methods
        /// below do the same.
        /// </summary>
        public List<Enquiry> GetAll()
        {
            return GeminiContext.Enquiries.GetAll();
        }

        public Enquiry Get(int id)
        {
            return GeminiContext.Enquiries.Get(id);
        }

        public List<Enquiry> Get(string messageId)
        {
            return GeminiContext.Enquiries.Get(messageId);
        }

        public Enquiry Update(Enquiry enquiry)
        {
            return GeminiContext.Enquiries.Update(enquiry);
        }

        public void Delete(int id)
        {
            GeminiContext.Enquiries.Delete(id);
        }
    }
}
