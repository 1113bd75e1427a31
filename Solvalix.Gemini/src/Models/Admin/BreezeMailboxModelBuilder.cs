/*
 * Builds the admin screens for incoming mailboxes: the mailbox list, the editor form's model with
 * all its dropdowns, and the save step that turns a posted form into an EnquiryMailbox.
 * GetEditModel fills each dropdown and picks its selected value from the mailbox. The project and
 * issue type lists start with a zero-id default entry, which SaveData stores as null. SaveData
 * creates or updates the mailbox. For OAuth mailboxes it then either returns an authorization URL
 * to begin sign-in, or runs a connection test and returns its message with the id. Editor routes
 * requests to the full editor, an issue-type partial or an IMAP folder lookup, and the last two
 * reuse the same form field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Breeze;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Unity;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Infrastructure.Helpers;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Carries one mailbox plus every option list the mailbox editor view binds to; the four
    /// MultiSelectLists share one set of match expressions and differ only in which ids are
    /// preselected.
    /// </summary>
    public class BreezeMailboxEditModel : BaseAdminModel
    {
        public EnquiryMailbox Mailbox { get; set; }
        public SelectList SmtpServers { get; set; }
        public SelectList AlertTemplates { get; set; }
        public SelectList AuthModes { get; set; }
        public SelectList OAuthProviders { get; set; }
        public SelectList MailboxTypes { get; set; }
        public SelectList ExchangeVersions { get; set; }
        public SelectList Projects { get; set; }
        public SelectList IssueTypes { get; set; }
        public SelectList Queues { get; set; }
        public MultiSelectList SubjectLikeMatchExpressions { get; set; }
        public MultiSelectList SubjectNotLikeMatchExpressions { get; set; }
        public MultiSelectList ReplaceMatchExpressions { get; set; }
        public MultiSelectList TruncateMatchExpressions { get; set; }
        public SelectList SslProtocol { get; set; }
    }
    /// <summary>
    /// Serves list, edit, property, save and delete requests for mailboxes through the Controller's
    /// managers and request values.
    /// </summary>
    public class BreezeMailboxModelBuilder : BaseAdminModelBuilder
    {
        public override BaseAdminModel GetModel()
        {
            // The message is shown only when the request carries a truthy OAuth value; otherwise
            // it is empty.
            return new BreezeMailboxModel { Mailboxes = Controller.MailboxManager.GetAll(), Message = Controller.Request["OAuth"].ToBool() ? "OAuth Complete" : string.Empty };
        }

        /// <summary>
        /// Works for both new and existing mailboxes: a mailbox with Id 0 takes its issue-type
        /// project from the first queue, while a saved one uses its own project or its queue's
        /// project.
        /// </summary>
        public BreezeMailboxEditModel GetEditModel(EnquiryMailbox mailbox)
        {
            BreezeMailboxEditModel model = new BreezeMailboxEditModel();

            model.Mailbox = mailbox;

            Dictionary<string, string> sslModes = new Dictionary<string, string>();
            sslModes.Add(GeminiConfigurationOptionSslProtocol.Auto.ToString(), "Auto");
            sslModes.Add(GeminiConfigurationOptionSslProtocol.Ssl2.ToString(), "Ssl2");
            sslModes.Add(GeminiConfigurationOptionSslProtocol.Ssl3.ToString(), "Ssl3");
            sslModes.Add(GeminiConfigurationOptionSslProtocol.Tls.ToString(), "Tls1");
            sslModes.Add(GeminiConfigurationOptionSslProtocol.Tls11.ToString(), "Tls1.1");
            sslModes.Add(GeminiConfigurationOptionSslProtocol.Tls12.ToString(), "Tls1.2");
            sslModes.Add(GeminiConfigurationOptionSslProtocol.AutoTls.ToString(), "Tls Auto");
            // Keys are the enum names and labels are display text, so the posted SslMode value,
            // stored as-is by SaveData, matches a key and reselects that option here.
            model.SslProtocol = new SelectList(sslModes, "Key", "Value", mailbox.SslMode);

            var servers = Controller.SmtpServerManager.GetAll();
            // A "Do Not Respond" entry is put at the top so the mailbox can be left without an
            // SMTP server.
            servers.Insert(0, new EnquirySmtpServer("Do Not Respond"));

            model.SmtpServers = new SelectList(servers, "Id", "Name");

            var templateBus = GeminiApp.Container.Resolve<Contracts.Business.IAlertTemplates>();
            // Only BreezeReply templates are offered, again headed by a "Do Not Respond" entry.
            var templates = templateBus.FindWhere(c => c.AlertType == Commons.AlertTemplateType.BreezeReply).ToList();
            templates.Insert(0, new Gemini.Commons.Entity.AlertTemplate("Do Not Respond"));

            model.AlertTemplates = new SelectList(templates, "Id", "Label");

            model.AuthModes = new SelectList(Enum.GetValues(typeof(IncomingAuthenticationMode)));

            // A mailbox whose mode is None, such as a fresh one, gets Report preselected.
            if (mailbox.Mode != MailboxMode.None)
                model.MailboxTypes = new SelectList(Enum.GetValues(typeof(MailboxMode)), mailbox.Mode);
            else
                model.MailboxTypes = new SelectList(Enum.GetValues(typeof(MailboxMode)), MailboxMode.Report);

            model.ExchangeVersions = new SelectList(Enum.GetValues(typeof(ExchangeVersion)));

            List<Gemini.Commons.Entity.Project> projects = Controller.ProjectManager.GetAll().Select(p=>p.Entity).ToList();
            // The Id 0 entry means no project of its own; SaveData turns any project id that is
            // not positive into a null ProjectId.
            projects.Insert(0, new Gemini.Commons.Entity.Project { Name = "Set at Enquiry Queue", Id = 0 });

            model.Projects = new SelectList(projects,"Id","Name");

            List<EnquiryQueue> queues = Controller.GeminiContext.EnquiryQueues.GetAll();

            // The selected queue is the mailbox's own queue if set, otherwise the first queue.
            // With no queues at all a single Id 0 entry asks the user to add one.
            if (mailbox.QueueId != 0)
                model.Queues = new SelectList(queues, "Id", "Name", mailbox.QueueId);
            else if (queues.Count == 0)
            {
                // Replacing the list also keeps queues[0] below from indexing an empty list when
                // no queue exists.
                queues = new List<EnquiryQueue>();
                queues.Add(new EnquiryQueue { Id=0,Name="Please add a Queue first."}) ;
                model.Queues = new SelectList(queues, "Id", "Name", 0);
            }
            else
                model.Queues = new SelectList(queues, "Id", "Name", queues.First().Id);

            int projectId = 0;

            // Example: a saved mailbox with ProjectId null and QueueId 5, where queue 5 belongs to
            // project 12, gets the issue types of project 12. If the queue is not found, projectId
            // stays 0 and only the default entry is offered.
            if (mailbox.Id == 0)
                projectId = queues[0].ProjectId;
            else
            {
                if ( mailbox.ProjectId.HasValue )
                    projectId = mailbox.ProjectId.Value;
                if (projectId == 0)
                {
                    var queue = Controller.QueueManager.Get(mailbox.QueueId);

                    if (queue != null)
                        projectId = queue.ProjectId;
                }
            }

            model.IssueTypes = GetIssueTypeList(projectId);

            List<MatchExpression> matchExpressions = Controller.MatchExpressionManager.GetAll();

            // Stored expressions are '|'-delimited ids, so "3|7" preselects expressions 3 and 7 in
            // this list.
            model.SubjectLikeMatchExpressions = new MultiSelectList(matchExpressions, "Id", "Name", mailbox.SubjectLikeExpressions.ToIntList('|'));

            model.SubjectNotLikeMatchExpressions = new MultiSelectList(matchExpressions, "Id", "Name", mailbox.SubjectNotLikeExpressions.ToIntList('|'));

            model.ReplaceMatchExpressions = new MultiSelectList(matchExpressions, "Id", "Name", mailbox.ReplaceExpressions.ToIntList('|'));

            model.TruncateMatchExpressions = new MultiSelectList(matchExpressions, "Id", "Name", mailbox.TruncateExpressions.ToIntList('|'));

            // Provider keys are matched against the mailbox's stored OAuthProvider, which SaveData
            // sets to "M365" for Microsoft365 mailboxes.
            model.OAuthProviders = new SelectList(Mailer.OAuth.OAuthTokenManager.GetSupportedProviders(), "Key", "Value", model.Mailbox.OAuthProvider);

            return model;
        }

        /// <summary>
        /// Returns the issue types of the project's template only when the project id is positive,
        /// the project is found and its template id is positive. In every other case the list holds
        /// just the "Use Project Default" entry with Id 0.
        /// </summary>
        public SelectList GetIssueTypeList(int projectId)
        {
            int templateId = 0;
            if (projectId > 0)
            {
                var project = Controller.ProjectManager.Get(projectId);
                if (project != null)
                {
                    templateId = project.Entity.TemplateId;
                }

                if (templateId > 0)
                {
                    var issueTypes = Controller.MetaManager.TypeGetAll(templateId).Select(t => t.Entity).ToList();
                    issueTypes.Insert(0, new Gemini.Commons.Meta.IssueType { Image = "assets/images/gemini.png", Label = "Use Project Default", Id = 0 });

                    // Unlike the fallback list, this one is keyed by id string and its text is
                    // HTML with an icon, built by GetIssueTypeWithImages.
                    SelectList issueTypeSelectList = new SelectList(GetIssueTypeWithImages(issueTypes), "Key", "Value");
                    return issueTypeSelectList;
                }
            }
            List<Gemini.Commons.Meta.IssueType> issueTypeGemail = new List<Gemini.Commons.Meta.IssueType>();
            issueTypeGemail.Insert(0, new Gemini.Commons.Meta.IssueType { Image = "assets/images/gemini.png", Label = "Use Project Default", Id = 0 });

            // The fallback binds Id and Label directly, so its text is the plain label without an
            // image.
            SelectList issueTypeDefaultSelectList = new SelectList(issueTypeGemail, "Id", "Label");
            return issueTypeDefaultSelectList;

        }

        /// <summary>
        /// Maps each issue type id, as a string, to an img tag whose source is the user context URL
        /// followed by the type's image path, then the label. Dictionary.Add throws if two entries
        /// share an id.
        /// </summary>
        private Dictionary<string, string> GetIssueTypeWithImages(List<Gemini.Commons.Meta.IssueType> issueTypeList)
        {
            Dictionary<string, string> issueTypedictionary = new Dictionary<string, string>();
            foreach (var issueType in issueTypeList)
            {
                issueTypedictionary.Add(issueType.Id.ToString(), string.Format("<img src='{1}{0}' style='vertical-align: text-bottom' /> {2}", issueType.Image,GeminiApp.UserContext().Url,issueType.Label));
            }
            return issueTypedictionary;
        }

        public override string GetProperty(int id, string property)
        {
            EnquiryMailbox mailbox = Controller.MailboxManager.Get(id);
            return GetValue(mailbox, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            EnquiryMailbox mailbox = Controller.MailboxManager.Get(id);
            SetValue(mailbox, property, value, false);
            // The returned value is read back from the entity that Update returns, not from the
            // posted value.
            return GetValue(Controller.MailboxManager.Update(mailbox), property);
        }

        /// <summary>
        /// Saves the posted mailbox. Returns an OAuth authorization URL when sign-in is still
        /// needed, otherwise the connection test message and the mailbox's id.
        /// </summary>
        public override object SaveData()
        {
            // An id of 0 creates a new mailbox; any other id loads and edits the existing one.
            int id = Controller.Request["id"].ToInt();

            EnquiryMailbox mailbox;
            EnquiryMailbox unchangedMailbox = null;

            if (id == 0)
            {
                mailbox = new EnquiryMailbox();
                mailbox.LastMessageDate = null;
                mailbox.LastMessageId = null;
                mailbox.AlertTemplateId = null;
                // A new mailbox always stores the encrypted form password, even when it is empty.
                mailbox.Password = Controller.Request["Password"].Encrypt(SecretsHelper.EncryptionKey);
            }
            else
            {
                mailbox = Controller.MailboxManager.Get(id);
                // Loaded separately through GeminiContext and used later only as the comparison
                // baseline for OAuthTokenManager.HasChanged; it stays null for new mailboxes.
                unchangedMailbox = Controller.GeminiContext.EnquiryMailboxes.Get(id);
                var password = Controller.Request["Password"];
                // "NO_CHANGE" is the form's marker for keeping the stored password.
                if (password != mailbox.Password && password != "NO_CHANGE")
                    mailbox.Password = Controller.Request["Password"].Encrypt(SecretsHelper.EncryptionKey);
            }

            mailbox.Name = Controller.Request["Name"];
            mailbox.Server = Controller.Request["Server"].EnsureValue().Trim();
            mailbox.ServerPort = Controller.Request["ServerPort"].ToInt();
            mailbox.Username = Controller.Request["Username"].EnsureValue().Trim();
            // Enum.Parse ignores case but throws if the field is missing or names no enum member,
            // so these three fields must always be posted.
            mailbox.AuthenticationMode = (IncomingAuthenticationMode)Enum.Parse(typeof(IncomingAuthenticationMode), Controller.Request["AuthMode"], true);
            mailbox.Mode = (MailboxMode)Enum.Parse(typeof(MailboxMode), Controller.Request["MailboxType"], true);
            mailbox.UseSsl = Controller.Request["UseSSL"].ToBool();
            mailbox.SslMode = Controller.Request["SslMode"];
            mailbox.ImapFolder = Controller.Request["ImapFolder"];
            mailbox.EmailAddress = Controller.Request["EmailAddress"];
            mailbox.BlackList = Controller.Request["BlackList"] ?? string.Empty;
            mailbox.WhiteList = Controller.Request["WhiteList"] ?? string.Empty;
            mailbox.NoReplyList = Controller.Request["NoReplyList"];
            mailbox.DeleteMessages = Controller.Request["DeleteMessages"].ToBool();
            mailbox.OnlyProcessUnread = Controller.Request["OnlyProcessUnread"].ToBool();
            mailbox.Domain = Controller.Request["Domain"];
            mailbox.ExchangeVersion = (ExchangeVersion)Enum.Parse(typeof(ExchangeVersion), Controller.Request["ExchangeVersion"], true);
            mailbox.SubjectLikeExpressions = FormHelper.FormValueAsDelimitedOptions(Controller.Request.Form["SubjectLikeExpressions"]);
            mailbox.SubjectNotLikeExpressions = FormHelper.FormValueAsDelimitedOptions(Controller.Request.Form["SubjectNotLikeExpressions"]);
            mailbox.TruncateExpressions = FormHelper.FormValueAsDelimitedOptions(Controller.Request.Form["TruncateExpressions"]);
            mailbox.ReplaceExpressions = FormHelper.FormValueAsDelimitedOptions(Controller.Request.Form["ReplaceExpressions"]);
            mailbox.StripSignature = Controller.Request["StripSignature"].ToBool();
            mailbox.Options.AddNewUsers = Controller.Request["AddNewUsers"].ToBool();
            mailbox.UseSenderAsSubmitter = Controller.Request["UseSenderAsSubmitter"].ToBool();
            mailbox.IgnoreAttachments = Controller.Request["IgnoreAttachments"].ToBool();

            // OAuth
            if (mailbox.AuthenticationMode == IncomingAuthenticationMode.OAuth || mailbox.ExchangeVersion == ExchangeVersion.Microsoft365)
            {
                mailbox.ClientId = Controller.Request["ClientId"];
                mailbox.TenantId = Controller.Request["TenantId"];
                mailbox.OAuthProvider = mailbox.ExchangeVersion == ExchangeVersion.Microsoft365 ? "M365" : Controller.Request["OAuthProvider"];
                var secret = Controller.Request["ClientSecret"] ?? string.Empty;
                // The secret is re-encrypted when none is stored yet or the form sent a real
                // value; a missing field becomes an encrypted empty string.
                if (mailbox.ClientSecret == null || secret != "NO_CHANGE")
                    mailbox.ClientSecret = secret.Encrypt(SecretsHelper.EncryptionKey);
                mailbox.Scopes = Controller.Request["Scopes"];
                mailbox.AuthenticationMode = IncomingAuthenticationMode.OAuth;
                if (string.IsNullOrEmpty(mailbox.ImapFolder))
                {
                    // OAuth mailboxes default to the INBOX folder when none was given.
                    mailbox.ImapFolder = "INBOX";
                }
            }

            int smtpServerId = Controller.Request["SmtpServer"].ToInt();
            // Each optional reference is cleared first and set only for a usable id, so a
            // placeholder choice stores null. SMTP server, project and issue type need a positive
            // id, while the alert template only needs a non-zero one.
            mailbox.SmtpServerId = null;

            if (smtpServerId > 0)
                mailbox.SmtpServerId = smtpServerId;

            int alertTemplateId = Controller.Request["AlertTemplate"].ToInt();
            mailbox.AlertTemplateId = null;

            if (alertTemplateId != 0)
                mailbox.AlertTemplateId = alertTemplateId;

            int projectId = Controller.Request["Project"].ToInt();
            mailbox.ProjectId = null;

            if (projectId > 0)
                mailbox.ProjectId = projectId;

            int issueTypeId = Controller.Request["IssueType"].ToInt();
            mailbox.IssueTypeId = null;

            if (issueTypeId > 0)
                mailbox.IssueTypeId = issueTypeId;

            // The queue id is stored unchecked, including 0.
            mailbox.QueueId = Controller.Request["Queue"].ToInt();

            if (id == 0)
                Controller.MailboxManager.Create(mailbox);
            else
                Controller.MailboxManager.Update(mailbox);

            if (mailbox.AuthenticationMode == IncomingAuthenticationMode.OAuth)
            {
                // Sign-in starts again for a new mailbox, when HasChanged reports a difference
                // from the baseline, or when no token is stored. In that case the caller receives
                // the provider's authorization URL as a string instead of the usual anonymous
                // object.
                if (mailbox.Id == 0 || Mailer.OAuth.OAuthTokenManager.HasChanged(unchangedMailbox, mailbox) || mailbox.TokenStore == null)
                {
                    // Any stale token is cleared and saved before sign-in begins, so the old one
                    // cannot be reused.
                    if(mailbox.TokenStore != null)
                    {
                        mailbox.TokenStore = null;
                        Controller.MailboxManager.Update(mailbox);
                    }
                    var tokenManager = new Mailer.OAuth.OAuthTokenManager(GeminiApp.Config.Url);
                    var provider = tokenManager.Create(mailbox, null);
                    return provider.GetAuthorizationUrl();
                }
            }

            string message = string.Empty;
            // Reached only when no new sign-in is needed. The connection test fills message and
            // returns whether it succeeded.
            bool testOk = Infrastructure.Helpers.BreezeHelper.Test(mailbox, out message);
            // On bad OAuth login clear the creds we saved
            if(!testOk && mailbox.AuthenticationMode == IncomingAuthenticationMode.OAuth)
            {
                message = "OAuth error, please try again. " + message;
                mailbox.TokenStore = null;
                Controller.MailboxManager.Update(mailbox);
            }

            return new { Message = message, Id = mailbox.Id };
        }

        /// <summary>
        /// Dispatches on the "t" request value: "imap" returns folder names, "itype" returns only
        /// the issue-type dropdown, and anything else renders the full editor for the request's Id.
        /// </summary>
        public override string Editor()
        {
            string type = Controller.Request["t"];

            if (type == "imap")
                return GetImapFolders();
            else if (type == "itype")
                return GetIssueTypes();
            else
            {

                int id = Controller.Request["Id"].ToInt();

                EnquiryMailbox mailbox = Controller.MailboxManager.Get(id);

                BreezeMailboxEditModel model = GetEditModel(mailbox);

                return Infrastructure.BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/Mailbox.cshtml", model);
            }
        }

        /// <summary>
        /// The project comes from the posted Project field, or from the posted queue's project when
        /// that is 0. The result is rendered as just the issue-type partial.
        /// </summary>
        private string GetIssueTypes()
        {
            int projectId = Controller.Request["Project"].ToInt();
            if (projectId == 0)
            {
                int queueId = Controller.Request["Queue"].ToInt();
                var queue = Controller.QueueManager.Get(queueId);

                if (queue != null)
                    projectId = queue.ProjectId;
            }

            var list = GetIssueTypeList(projectId);

            var model = new BreezeMailboxEditModel { IssueTypes = list };
            return Infrastructure.BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/IssueTypes.cshtml", model);
        }

        /// <summary>
        /// Builds a mailbox from the stored one (or a blank one when id is not positive), overlays
        /// any posted connection fields, and forces ImapFolders mode with an empty folder. It asks
        /// BreezeHelper for the folder list and persists nothing. Any exception is returned as its
        /// message text rather than thrown.
        /// </summary>
        private string GetImapFolders()
        {
            var mailbox = new EnquiryMailbox();
            int id = Controller.Request["id"].ToInt();

            if (id > 0)
            {
                mailbox = Controller.MailboxManager.Get(id);
            }
            
            mailbox.Server = Controller.Request["Server"] ?? mailbox.Server;
            mailbox.ServerPort = Controller.Request["ServerPort"] != null ? Controller.Request["ServerPort"].ToInt() : mailbox.ServerPort;
            mailbox.Username = Controller.Request["Username"] ?? mailbox.Username;
            if (Controller.Request["Password"] != "NO_CHANGE")
                mailbox.Password = Controller.Request["Password"].Encrypt(SecretsHelper.EncryptionKey);
            mailbox.AuthenticationMode = (IncomingAuthenticationMode)Enum.Parse(typeof(IncomingAuthenticationMode), Controller.Request["AuthMode"], true);
            mailbox.Mode = MailboxMode.ImapFolders;
            mailbox.UseSsl = Controller.Request["UseSSL"] != null ? Controller.Request["UseSSL"].ToBool() : mailbox.UseSsl;
            mailbox.EmailAddress = Controller.Request["EmailAddress"] ?? mailbox.EmailAddress;
            mailbox.ImapFolder = "";

            try
            {
                return Infrastructure.Helpers.BreezeHelper.GetImapFolders(mailbox, GeminiApp.Config.Url);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// A blank mailbox has Id 0, so GetEditModel takes the new-mailbox path for its defaults.
        /// </summary>
        public override string Add()
        {
            BreezeMailboxEditModel model = GetEditModel(new EnquiryMailbox());

            return Infrastructure.BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Breeze/Editors/Mailbox.cshtml", model);
        }

        public override string DeleteMessage(int id)
        {
            EnquiryMailbox mailbox = Controller.MailboxManager.Get(id);
            // The confirmation text uses the mailbox's name.
            return string.Format("Delete {0}?", mailbox.Name);
        }

        public override string DeleteAction(int id)
        {
            EnquiryMailbox mailbox = Controller.MailboxManager.Get(id);
            // Deletes by the loaded entity's Id and returns an empty string.
            Controller.MailboxManager.Delete(mailbox.Id);

            return string.Empty;
        }
    }
}
