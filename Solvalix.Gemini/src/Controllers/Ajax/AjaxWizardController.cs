/*
 * Drives a step-by-step guided tour over AJAX. Each user's current type and step are kept in the
 * user widget store under the key pair WIZARD/WIZARD, and the matching partial view is rendered
 * from them. The client polls Pull to learn whether an expected action has taken place in the
 * application. Pull attaches or detaches static handlers on the global event dispatcher when state
 * is "1" or "0"; for any other state it reports a static flag that those handlers set. Step calls
 * Pull("0") for the stored step before moving on, and seeds sample data when a type is entered
 * with an empty step. Contact, Pricing and Feedback send mail and mark the tour "finished", which
 * GetCurrentView then reports as "End"; Download clears the flags, detaches every handler and
 * deletes the stored record.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.System;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Request validation is off, responses are never cached, and session state is read-only, so
    /// these frequent polling requests do not take the session's write lock.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, Location = System.Web.UI.OutputCacheLocation.None, NoStore = false)]
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]   
    public class AjaxWizardController : BaseAjaxController
    {
        /// <summary>
        /// Picks what the client shows on load: the start view when there is no usable record, the
        /// error "End" once the tour is finished, and otherwise the stored step re-entered through
        /// Step.
        /// </summary>
        public ActionResult GetCurrentView()
        {
            // Every action reads and writes this same key, so each user has exactly one tour
            // record.
            var data = GeminiContext.UserWidgetStore.Get<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD");
         
            if (data == null || data.Value == null || data.Value.CurrentType == null || data.Value.CurrentStep == null)
                return JsonSuccess(BaseController.RenderPartialViewToString(this, "~/views/wizard/start.cshtml"));
            
            // Contact, Pricing and Feedback write "finished"; the comparison ignores case.
            if (data.Value.CurrentStep.Equals("finished", StringComparison.InvariantCultureIgnoreCase))
            {
                // The flags are cleared here so that a later run cannot see results left over from
                // this one.
                _typeChanged = false;
                _resolved = false;
                _emailReply = false;
                _closed = false;
                _ticketCreated = false;
                return JsonError("End");
            }

            // Step first calls Pull("0") for this stored step, which detaches its handler on
            // reload, so the client must send Pull("1") again to resume listening.
            return Step(data.Value.CurrentType, data.Value.CurrentStep);

        }

        /// <summary>
        /// Validates both segments, detaches the previous step's handler, seeds data on an empty
        /// step, saves the new position and renders the view for it. For example, type "ticketing"
        /// with step "2" renders "~/views/wizard/ticketing/step2.cshtml".
        /// </summary>
        public ActionResult Step(string type, string step)
        {
            // Both values are placed into a view path, so values with file-name-invalid characters
            // or ".." are refused before anything is stored.
            if (!IsViewNameSegment(type) || !IsViewNameSegment(step))
                return JsonError("Invalid");

            var data = GeminiContext.UserWidgetStore.Get<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD");

            if (data != null && data.Value != null)
            {
                // The statics are pointed at the stored, previous position so that Pull detaches
                // that step's handler and not the new one's.
                _currentPullStep = data.Value.CurrentStep;
                _currentPullType = data.Value.CurrentType;

                // Only the side effect matters here; the returned result is discarded.
                Pull("0");
            }

            // An empty step means a type is just starting: "issues" and "ticketing" seed their
            // data, any other type simply begins, and every type continues at step "1".
            if (step.IsEmpty())
            {
                switch (type.ToLower())
                {
                    case "issues":
                        CreateIssues();
                        break;
                    case "ticketing":
                        CreateTicketing();
                        break;
                }
                step = "1";
            }

            // From here on, Pull calls act on the new position without needing to read the store.
            _currentPullStep = step;
            _currentPullType = type;
           
            // The whole value is replaced, so any other fields of the earlier record are not
            // carried over.
            GeminiContext.UserWidgetStore.Save<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD", new WizardData { CurrentType = type, CurrentStep = step });

            // "end" is matched regardless of case. It blocks this request for three seconds and
            // then renders one shared end view for every type.
            if (step.Equals("end", StringComparison.InvariantCultureIgnoreCase))
            {
                Thread.Sleep(3000);
                return JsonSuccess(BaseController.RenderPartialViewToString(this, string.Format("~/views/wizard/End.cshtml", type, step)));
            }

            return JsonSuccess(BaseController.RenderPartialViewToString(this, string.Format("~/views/wizard/{0}/step{1}.cshtml", type, step)));
        }

        public AjaxWizardController()
        {          
        }

        /// <summary>
        /// Empty values pass. Otherwise the value must contain no character from
        /// Path.GetInvalidFileNameChars and no "..": "2" passes, while "a/b" and "..x" are refused.
        /// </summary>
        private static bool IsViewNameSegment(string value)
        {
            return value.IsEmpty() || (value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && !value.Contains(".."));
        }


        /// <summary>
        /// State "1" attaches the handler for the current type and step, and "0" detaches it. Any
        /// other state polls: the result is "1" once that step's flag is set, otherwise "0". Only
        /// sla step 4, itil step 4 and ticketing steps 1 to 3 have handlers; every other
        /// combination returns "0".
        /// </summary>
        public ActionResult Pull(string state)
        {
            // The statics are empty before Step has run in this process, so the position is read
            // from the user's stored record instead.
            if(_currentPullType.IsEmpty() || _currentPullStep.IsEmpty())
            {
                var data = GeminiContext.UserWidgetStore.Get<WizardData>(CurrentUser.Entity.Id, "WIZARD", "WIZARD");
                _currentPullType = data.Value.CurrentType;
                _currentPullStep = data.Value.CurrentStep;
            }

            switch (_currentPullType.ToLower())
            {
                case "sla":
                    var sStep = _currentPullStep.ToLower();
                    switch (sStep)
                    {
                        case "4":
                            // Event += adds another copy of the delegate on each call, so every
                            // "1" needs a matching "0" to leave no handler attached.
                            if (state == "1")
                                GeminiEventDispatcher.Instance.AfterIssueResolutionChangeEvent += AfterIssueResolutionChangeEvent;
                            else if (state == "0")
                                GeminiEventDispatcher.Instance.AfterIssueResolutionChangeEvent -= AfterIssueResolutionChangeEvent;
                            else if (_resolved)
                                return JsonSuccess("1");
                            break;
                    }
                    
                    break;
                case "itil":
                    var iStep = _currentPullStep.ToLower();
                    switch (iStep)
                    {
                        case "4":
                            // Polling here succeeds once any issue's type has been changed after
                            // the handler was attached.
                            if (state == "1")
                                GeminiEventDispatcher.Instance.AfterIssueUpdatedEvent += AfterIssueUpdatedEvent;
                            else if (state == "0")
                                GeminiEventDispatcher.Instance.AfterIssueUpdatedEvent -= AfterIssueUpdatedEvent;
                            else if (_typeChanged)
                                return JsonSuccess("1");
                            break;
                    }
                    break;

                //ticketing 1, create user, 2 reply, 3 close
                case "ticketing":
                    switch (_currentPullStep.ToLower())
                    {
                        // Ticketing step "1" waits for a ticket that arrived by mail, step "2" for
                        // a reply comment and step "3" for a status change to closed.
                        case "1":
                            if (state == "1")
                                GeminiEventDispatcher.Instance.AfterIssueCreatedEvent += AfterIssueCreatedEvent;
                            else if (state == "0")
                                GeminiEventDispatcher.Instance.AfterIssueCreatedEvent -= AfterIssueCreatedEvent;
                            else if (_ticketCreated)
                                return JsonSuccess("1");
                            break;
                        case "2":
                            if (state == "1")
                                GeminiEventDispatcher.Instance.AfterIssueCommentedEvent += AfterIssueCommentedEvent;
                            else if (state == "0")
                                GeminiEventDispatcher.Instance.AfterIssueCommentedEvent -= AfterIssueCommentedEvent;
                            else if (_emailReply)
                                return JsonSuccess("1");
                            break;
                        case "3":
                            if (state == "1")
                                GeminiEventDispatcher.Instance.AfterIssueStatusChangeEvent += AfterIssueStatusChangeEvent;
                            else if (state == "0")
                                GeminiEventDispatcher.Instance.AfterIssueStatusChangeEvent -= AfterIssueStatusChangeEvent;
                            else if (_closed)
                                return JsonSuccess("1");
                            break;
                    }
                    break;
            }
            
            return JsonSuccess("0");
        }

        /// <summary>
        /// Requires a name and a well-formed email. It mails a fixed recipient with the sender set
        /// to the visitor, restores the configured sender, then marks the tour finished.
        /// </summary>
        public ActionResult Contact(string firstname, string email, string phone)
        {
            if (firstname.IsEmpty() || email.IsEmpty() || !StringExtensions.IsEmail(email))
                return JsonError("Missing");

            //send trial email
            string error;
            // GeminiApp.Config is shared application configuration, so the sender values are
            // swapped only for the duration of the send and then put back.
            var oldEmail = GeminiApp.Config.SMTPFromEmailAddress;
            var oldDisplay = GeminiApp.Config.SMTPFromDisplayName;

            GeminiApp.Config.SMTPFromEmailAddress = email;
            GeminiApp.Config.SMTPFromDisplayName = firstname;

            // With firstname "Ann" and phone "123", the body reads "Name:Ann, Email: {email},
            // Phone:123, Site:{site url}".
            EmailHelper.Send(GeminiApp.Config, "Gemini Trial Contact - Contact Me", string.Format("Name:{0}, Email: {1}, Phone:{2}, Site:{3}", firstname, email, phone, this.UserContext.Url), "sales@vendor.example", "Vendor Sales", true, out error);

            GeminiApp.Config.SMTPFromEmailAddress = oldEmail;
            GeminiApp.Config.SMTPFromDisplayName = oldDisplay;

            // The existing record is reused so that only the step changes and CurrentType is kept;
            // a new one is built if none exists.
            var data = GeminiContext.UserWidgetStore.Get<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD");
          
            if(data == null || data.Value == null)
            {
                data = new UserWidgetData<WizardData>();
                data.Value = new WizardData();
            }
            
            // GetCurrentView answers "End" once it sees this value.
            data.Value.CurrentStep = "finished";
            
            GeminiContext.UserWidgetStore.Save<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD", data.Value);
            
            return JsonSuccess();
        }

        /// <summary>
        /// These flags are static, so every request and controller instance in the process sees the
        /// same values. The event handlers set them, Pull reads them, and they are reset by
        /// Download and by the "finished" branch of GetCurrentView.
        /// </summary>
        static bool _closed = false;
        static bool _emailReply = false;
        static bool _ticketCreated = false;
        static bool _resolved = false;
        static bool _typeChanged = false;


        /// <summary>
        /// The type and step that Pull acts on; Step sets them, and Pull falls back to the store
        /// when either is empty.
        /// </summary>
        static string _currentPullType;
        static string _currentPullStep;

        /// <summary>
        /// Ends the tour: clears the flags, detaches all five handlers, deletes the stored record
        /// so the start view shows next time, and returns the site URL.
        /// </summary>
        public ActionResult Download(string firstname, string email, string phone)
        {
            _typeChanged = false;
            _resolved = false;
            _emailReply = false;
            _closed = false;
            _ticketCreated = false;

            try
            {
                // Any exception thrown by these removals is swallowed so that the record is still
                // deleted.
                GeminiEventDispatcher.Instance.AfterIssueResolutionChangeEvent -= AfterIssueResolutionChangeEvent;
                GeminiEventDispatcher.Instance.AfterIssueUpdatedEvent -= AfterIssueUpdatedEvent;
                GeminiEventDispatcher.Instance.AfterIssueCreatedEvent -= AfterIssueCreatedEvent;
                GeminiEventDispatcher.Instance.AfterIssueCommentedEvent -= AfterIssueCommentedEvent;
                GeminiEventDispatcher.Instance.AfterIssueStatusChangeEvent -= AfterIssueStatusChangeEvent;
            }
            catch { };//in case it has been taken out already

            var data = GeminiContext.UserWidgetStore.Get<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD");

            if (data != null)
            {
                GeminiContext.UserWidgetStore.Delete(data.Id);
            }

            return JsonSuccess(new { url = UserContext.Url});
        }

        /// <summary>
        /// Works like Contact, but with a different subject, and it returns a fixed pricing page
        /// URL for the client to open.
        /// </summary>
        public ActionResult Pricing(string firstname, string email, string phone)
        {
            if (firstname.IsEmpty() || email.IsEmpty() || !StringExtensions.IsEmail(email))
                return JsonError("Missing");

            //send trial email
            string error;
            var oldEmail = GeminiApp.Config.SMTPFromEmailAddress;
            var oldDisplay = GeminiApp.Config.SMTPFromDisplayName;

            GeminiApp.Config.SMTPFromEmailAddress = email;
            GeminiApp.Config.SMTPFromDisplayName = firstname;

            EmailHelper.Send(GeminiApp.Config, "Gemini Trial Contact - Pricing", string.Format("Name:{0}, Email: {1}, Phone:{2}, Site:{3}", firstname, email, phone, this.UserContext.Url), "sales@vendor.example", "Vendor Sales", true, out error);

            GeminiApp.Config.SMTPFromEmailAddress = oldEmail;
            GeminiApp.Config.SMTPFromDisplayName = oldDisplay;

            var data = GeminiContext.UserWidgetStore.Get<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD");

            if (data == null || data.Value == null)
            {
                data = new UserWidgetData<WizardData>();
                data.Value = new WizardData();
            }

            data.Value.CurrentStep = "finished";

            GeminiContext.UserWidgetStore.Save<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD", data.Value);

            return JsonSuccess(new { url = "http://www.vendor.example/pricing" });
        }

        /// <summary>
        /// The sender and the body's name and email come from the signed-in user, and the body
        /// includes the comment text.
        /// </summary>
        public ActionResult Feedback(string comment)
        {
            if(comment.IsEmpty())
                return JsonError("Missing");

            //send trial email
            string error;
            var oldEmail = GeminiApp.Config.SMTPFromEmailAddress;
            var oldDisplay = GeminiApp.Config.SMTPFromDisplayName;

            GeminiApp.Config.SMTPFromEmailAddress = CurrentUser.Entity.Email;
            GeminiApp.Config.SMTPFromDisplayName = CurrentUser.Fullname;

            EmailHelper.Send(GeminiApp.Config, "Gemini Trial Contact - Feedback", string.Format("Name:{0}, Email: {1}, Comment:{2}, Site:{3}", CurrentUser.Fullname, CurrentUser.Entity.Email, comment, this.UserContext.Url), "sales@vendor.example", "Vendor Sales", true, out error);

            GeminiApp.Config.SMTPFromEmailAddress = oldEmail;
            GeminiApp.Config.SMTPFromDisplayName = oldDisplay;

            var data = GeminiContext.UserWidgetStore.Get<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD");

            if (data == null || data.Value == null)
            {
                data = new UserWidgetData<WizardData>();
                data.Value = new WizardData();
            }

            data.Value.CurrentStep = "finished";

            GeminiContext.UserWidgetStore.Save<WizardData>(this.CurrentUser.Entity.Id, "WIZARD", "WIZARD", data.Value);

            return JsonSuccess();
        }

        #region Ticketing Events

        /// <summary>
        /// Ignores updates that leave the status unchanged. It sets _closed when the new status's
        /// label is "closed", ignoring case.
        /// </summary>
        public static void AfterIssueStatusChangeEvent(IssueEventArgs obj)
        {
            if (obj.Entity.StatusId == obj.Previous.StatusId)
                return;

            var s = GeminiApp.Cache().Meta.StatusGet(obj.Entity.StatusId);

            if (s.Label.Equals("closed", StringComparison.InvariantCultureIgnoreCase))
            {
                _closed = true;
            }
        }

        /// <summary>
        /// Only comments whose originator type is User set the flag.
        /// </summary>
        public static void AfterIssueCommentedEvent(IssueCommentEventArgs obj)
        {            
            if(obj.Entity.OriginatorType == IssueOriginatorType.User)
            {
                _emailReply = true;
            }
        }

        /// <summary>
        /// An issue counts as a mailed-in ticket when it has a mailbox id above zero, or when its
        /// originator data contains '@'. A null MailboxId reads as 0, so only the originator data
        /// check can apply.
        /// </summary>
        public static void AfterIssueCreatedEvent(IssueEventArgs obj)
        {
            if (obj.Entity.MailboxId.GetValueOrDefault() > 0 || (obj.Entity.OriginatorData.HasValue() && obj.Entity.OriginatorData.Contains('@')))
            {
                _ticketCreated = true;
            }
        }

        #endregion Ticketing Events

        #region Event Handlers

        /// <summary>
        /// Any update that changes the issue type sets the flag.
        /// </summary>
        public static void AfterIssueUpdatedEvent(IssueEventArgs obj)
        {
            if (obj.Entity.TypeId != obj.Previous.TypeId)
                _typeChanged = true;
        }

        /// <summary>
        /// Sets _resolved only when the resolution actually changes to one labelled "Complete"
        /// (ignoring case); a resolution not found in the cache is skipped.
        /// </summary>
        public static void AfterIssueResolutionChangeEvent(IssueEventArgs obj)
        {
            if (obj.Entity.ResolutionId == obj.Previous.ResolutionId)
                return;

            var r = GeminiApp.Cache().Meta.ResolutionGet(obj.Entity.ResolutionId);
            
            if(r != null && r.Label.Equals("Complete", StringComparison.InvariantCultureIgnoreCase))
            {
                _resolved = true;
            }
        }


        #endregion Event Handlers

        #region Create Data
        /// <summary>
        /// Find or create, in order: the queue named "Default", the outgoing server matched by
        /// username, and the mailbox matched by address. Existing items are reused, so repeat runs
        /// create no duplicates, and the mailbox must come last because it stores the queue and
        /// server ids.
        /// </summary>
        void CreateTicketing()
        {
            // The name match ignores case, so a queue named "default" is reused.
            EnquiryQueue queue = QueueManager.GetAll().Find(q => q.Name.Equals("Default", StringComparison.InvariantCultureIgnoreCase));

            if(queue == null)
            {
                queue = new EnquiryQueue();
                queue.Color = string.Empty;
                queue.Name = "Default";
                queue.ProjectId = 18;
                queue.UserId = CurrentUser.Entity.Id;
                queue.Description = "Default";

                // The created queue is reassigned from the return value so that its Id is
                // available for the mailbox below.
                queue = QueueManager.Create(queue);
            }

            EnquirySmtpServer smtp = SmtpServerManager.GetAll().Find(s => s.Username.Equals("mailbox@trial-mailbox.example", StringComparison.InvariantCultureIgnoreCase));

            if(smtp == null)
            {
                smtp = new EnquirySmtpServer();
                smtp.Name = "Default";
                smtp.Server = "smtp.gmail.com";
                smtp.ServerPort = 465;
                smtp.AuthMode = SmtpAuthenticationMode.Login;
                smtp.Username = "mailbox@trial-mailbox.example";
                smtp.Password = SecretsHelper.Encrypt("MAILBOX_PASSWORD", SecretsHelper.EncryptionKey);
                smtp.EncodingType = SmtpEncodingType.UnicodeUTF8;
                smtp.UseSsl = true;
                smtp.SslMode = SmtpSslMode.Ssl;
                // The server is reassigned from the return value for the same reason; the mailbox
                // reads smtp.Id.
                smtp = SmtpServerManager.Create(smtp);
            }

            EnquiryMailbox box = MailboxManager.GetAll().Find(m => m.EmailAddress.Equals("mailbox@trial-mailbox.example", StringComparison.InvariantCultureIgnoreCase));

            if(box == null)
            {
                box = new EnquiryMailbox();
                box.QueueId = queue.Id;
                box.SmtpServerId = smtp.Id;
                box.LastMessageDate = null;
                box.LastMessageId = null;
                box.AlertTemplateId = null;
                box.Password = SecretsHelper.Encrypt("MAILBOX_PASSWORD", SecretsHelper.EncryptionKey);
                box.Name = "Default";
                box.Server = "imap.gmail.com";
                box.ServerPort = 993;
                box.Username = "mailbox@trial-mailbox.example";
                box.AuthenticationMode = IncomingAuthenticationMode.Standard;
                box.Mode = MailboxMode.Pop3OrImapEmails;
                box.UseSsl = true;
                box.ImapFolder = "Inbox";
                box.EmailAddress = "mailbox@trial-mailbox.example";
                box.BlackList = string.Empty;
                box.WhiteList = string.Empty;
                box.NoReplyList = string.Empty;
                box.DeleteMessages = true;
                box.Domain = string.Empty;
                box.ExchangeVersion = ExchangeVersion.EXCHANGE_2013_SP1;
                box.SubjectLikeExpressions = string.Empty;
                box.SubjectNotLikeExpressions = string.Empty;
                box.TruncateExpressions = "1";
                box.ReplaceExpressions = string.Empty;
                box.StripSignature = true;
                // Options.AddNewUsers and UseSenderAsSubmitter are set on the mailbox as they
                // stand.
                box.Options.AddNewUsers = true;
                box.UseSenderAsSubmitter = true;
                box.IgnoreAttachments = false;
                box.SmtpServerId = smtp.Id;
                box.AlertTemplateId = 5;
                box.ProjectId = 18;
                box.IssueTypeId = 66;
                box.QueueId = queue.Id;
                box = MailboxManager.Create(box);
            }
        }

        /// <summary>
        /// Moves the due dates of three fixed issues to five days ahead, to today and to thirty
        /// days ahead, measured from the current local time. They are sample items of a trial
        /// database; one that does not exist here is skipped.
        /// </summary>
        void CreateIssues()
        {
            var t = 70;
            var i = IssueManager.Get(t);
            
            // DateTime.Now includes the time of day, so each due date carries the current clock
            // time and not midnight.
            if (i != null) { i.Entity.DueDate = DateTime.Now.AddDays(5); IssueManager.Update(i.Entity, true); }
            
            t = 177;
            i = IssueManager.Get(t);            
            if (i != null) { i.Entity.DueDate = DateTime.Now; IssueManager.Update(i.Entity, true); }

            t = 130;
            i = IssueManager.Get(t);
            if (i != null) { i.Entity.DueDate = DateTime.Now.AddDays(30); IssueManager.Update(i.Entity, true); }
        }
        #endregion Create Data       
    }
}
