/*
 * Serves the admin screen for e-mail alert templates. It lists them with language and project
 * names, creates a default one, deletes, saves edits from a posted form, and renders the editor
 * dialog. Each entry point resolves the IAlertTemplates store from the container into the shared
 * _alerts field before using it, so no call order between them is needed. Saving writes the
 * template through the create or update path with dispatcher events around it. It then renders a
 * preview of the saved template against the first issue found, or a dummy issue, and returns that
 * HTML. The editor seeds new templates from a notification HTML file on disk and fills the
 * project, language and type dropdowns.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Utility.Helpers;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Dto.System;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.System;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;
using Unity;

namespace Solvalix.Gemini.Models.Admin
{
    public class SystemAlertTemplatesModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Reassigned at the start of every public method here, so its value never carries over
        /// from an earlier call.
        /// </summary>
        IAlertTemplates _alerts;

        public override BaseAdminModel GetModel()
        {
            _alerts = GeminiApp.Container.Resolve<IAlertTemplates>();

            SystemAlertTemplatesModel model = new SystemAlertTemplatesModel();

            List<AlertTemplate> temp = _alerts.GetAll();

            // One manager serves the whole loop; templates without a LanguageId keep no language
            // on the DTO.
            var languageManager = new LanguageManager(Controller.IssueManager);

            foreach (var template in temp)
            {
                var dto = new AlertTemplateDto(template);

                if (template.LanguageId.HasValue)
                {
                    dto.Language = languageManager.Get(template.LanguageId.Value);
                }

                var projects = template.GetAssociatedProjects();
                // Stays "All Projects" when the template has no associated projects or none of its
                // project ids resolve to an existing project.
                dto.AssociatedProjects = "All Projects";
                var builder = new StringBuilder();
                foreach (var proj in projects)
                {
                    var project = Controller.ProjectManager.Get(proj);
                    if (project != null)
                    {
                        // Each name is followed by ", ", so two projects "Alpha" and "Beta" give
                        // "Alpha, Beta, " before trimming.
                        builder.AppendFormat("{0}, ", project.Entity.Name);
                    }
                }

                //remove last two chars if necessary
                if (builder.Length > 2)
                {
                    // Shortening Length drops the trailing ", ", so "Alpha, Beta, " becomes
                    // "Alpha, Beta"; a length of 2 or less means no name was appended.
                    builder.Length -= 2;

                    dto.AssociatedProjects = builder.ToString();
                }

                model.Templates.Add(dto);
            }

            return model;
        }

        /// <summary>
        /// when you want a new one, from the main grid, only admin level sees this
        /// </summary>
        public override string Add()
        {
            _alerts = GeminiApp.Container.Resolve<IAlertTemplates>();

            var alert = new AlertTemplate();

            alert.Label = "Alert Template";
            alert.AlertType = AlertTemplateType.WhenCreated;
            alert.Content = "Your HTML code for the template";

            _alerts.Create(alert);

            return "OK";
        }

        /// <summary>
        /// Remove an Alert template from the collection
        /// </summary>
        public override string DeleteAction(int id)
        {
            _alerts = GeminiApp.Container.Resolve<IAlertTemplates>();

            var item = _alerts.Get(id);

            // The item is read before deletion so that both dispatcher events receive the entity,
            // including AfterDeleted once it is gone from the store.
            GeminiEventDispatcher.Instance.BeforeDeleted(Controller.UserContext.User.Entity, item);
            
            _alerts.Delete(id);

            GeminiEventDispatcher.Instance.AfterDeleted(Controller.UserContext.User.Entity, item);

            //if we return anything, it is an error mesage
            return string.Empty;
        }

        public override object SaveData()
        {
            _alerts = GeminiApp.Container.Resolve<IAlertTemplates>();

            // The id field is 0 for a template not yet saved, which sends it down the new-item
            // path below.
            int id = Controller.Request.Form["id"].ToInt(0);
            var name = Controller.Request.Form["name"];
            var content = Controller.Request.Form["content"];
            var projectid = Controller.Request.Form["Project"];
            // Subject falls back to an empty string; whether it has a value later decides if the
            // preview renders a subject from the template or uses a fixed one.
            var subject = Controller.Request.Form["subject"] ?? string.Empty;
            // A language of 0 or less leaves the item's current LanguageId as it is.
            var lang = Controller.Request.Form["language"].EnsureValue().ToInt();
            var type = Controller.Request.Form["Type"].ToEnum(AlertTemplateType.WhenCreated);

            AlertTemplate item;

            if (id == 0)
            {
                item = new AlertTemplate();
            }
            else
            {
                // If Get returns null for this id, nothing is saved and an empty string is
                // returned.
                item = _alerts.Get(id);
            }

            if (item != null)
            {
                item.Label = name;
                item.Content = content;
                // The project field is a comma-separated id list, e.g. "3,7" associates projects 3
                // and 7.
                item.SetAssociatedProjects(projectid.ToIntList(',', true));
                item.AlertType = type;

                if (lang > 0)
                {
                    // Picking a different language aims the save at the create branch instead of
                    // changing the stored row. For example, template 5 with no language and
                    // language 3 posted gets id and item.Id set to 0 and LanguageId set to 3.
                    if (item.LanguageId != lang)
                    {   
                        id = 0;//new insert

                        item.Id = 0;
                    }
                    item.LanguageId = lang;
                }

                item.Options.Subject = subject;

                // Creation requires both a new entity and id 0; the Before event may return a
                // replaced item, and that returned item is what gets stored.
                if (!item.IsExisting && id == 0)
                {
                    item = GeminiEventDispatcher.Instance.BeforeCreated(Controller.UserContext.User.Entity, item);

                    item = _alerts.Create(item);

                    GeminiEventDispatcher.Instance.AfterCreated(Controller.UserContext.User.Entity, item);
                }

                else if (item.IsExisting)
                {
                    // A second read of the stored template gives the Before/After update events
                    // the prior state alongside the edited item.
                    var old = GeminiApp.Container.Resolve<IAlertTemplates>().Get(id);

                    item = GeminiEventDispatcher.Instance.BeforeUpdated(Controller.UserContext.User.Entity, item, old);

                    item = _alerts.Update(item);

                    GeminiEventDispatcher.Instance.AfterUpdated(Controller.UserContext.User.Entity, item, old);
                }

                // Everything from here only previews the saved template for the current user,
                // using all templates read after the save; any exception is returned as its
                // message and stack trace in place of the preview.
                try
                {
                    //lets render a preview for the current user
                    var templateHelper = new AlertsTemplateHelper(GeminiApp.Container.Resolve<IAlertTemplates>().GetAll(), HttpHelper.GetWebsiteUrl(), new LanguageManager(Controller.IssueManager).GetActive());

                    // lets generate a fake one then using our current user data

                    var issues = Controller.IssueManager.GetIssues(string.Empty, true, 1);

                    // GetIssues above asks for at most one issue; the first one found supplies the
                    // sample data, otherwise this empty IssueDto is filled with sample values so
                    // every template type still has an issue to render against.
                    var theissue = new IssueDto();
                    
                    if (issues != null && issues.Count > 0)
                    {
                        theissue = issues[0];
                    }
                    // just incase we have no issues at all in gemini yet
                    else
                    {
                        theissue.Entity.Title = "Dummy";
                        theissue.Entity.Description = "Something";
                        theissue.Entity.ProjectId = 1;
                        theissue.Entity.Id = 123;
                    }
                    
                    // comment as per issue history
                    var comment = new IssueComment { Comment = "Did you see this issue?", Fullname = "Alex Sample" };
                    // The sample comment is appended, so it is the first comment only when the
                    // issue had none; the Breeze case below reads Comments[0].
                    theissue.Comments.Add(new IssueCommentDto(comment));
                    theissue.History = Controller.IssueManager.GetHistory(theissue);
                    theissue.ChangeLog = Controller.IssueManager.GetChangeLog(theissue, Controller.UserContext.User, Controller.UserContext.User, DateTime.MinValue);

                    // Key carries the rendered subject and Value the rendered body; a Key left
                    // empty means no subject is shown in the preview.
                    var contentKeyValue = new Pair<string, string>();

                    switch (item.AlertType)
                    {
                        //new issue created
                        // resource
                        case AlertTemplateType.WhenCreated:
                        case AlertTemplateType.WhenResourced:
                            // Build renders both subject and body; when the result has no subject,
                            // one is formed from the issue key and title, e.g. "[ABC-12] Login
                            // fails".
                            contentKeyValue = templateHelper.Build(item, theissue, Controller.UserContext.User);

                            if (contentKeyValue.Key.IsEmpty())
                            {
                                contentKeyValue.Key = string.Format("[{0}] {1}", theissue.IssueKey, theissue.Title);
                            }

                            break;
                        // alert type
                        case AlertTemplateType.AppNavAlerts:
                            var appModel = new AlertTypeAppNavAlertsTemplateModel();
                            appModel.TheRecipient = Controller.UserContext.User;
                            appModel.GeminiUrl = HttpHelper.GetWebsiteUrl();
                            appModel.Version = GeminiVersion.Version;

                            // Each list gets the same issue twice so the preview shows how the
                            // template lays out more than one item per section.
                            appModel.TheItemsUpdated.Add(theissue);
                            appModel.TheItemsUpdated.Add(theissue);
                            appModel.TheItemsCreated.Add(theissue);
                            appModel.TheItemsCreated.Add(theissue);
                            appModel.TheItemsCommented.Add(theissue);
                            appModel.TheItemsCommented.Add(theissue);

                            appModel.CardTitle = "Your Card";
                            appModel.CardComment = "Your Card Comment";
                            appModel.CardDescription = "Your Card Description";
                            appModel.CardKey = "Your Card Key";

                            contentKeyValue.Value = templateHelper.GenerateHtml(item, appModel);
                            // With a subject set, the template renders it through the call with
                            // true as the third argument; otherwise the fixed card key and
                            // description form the subject.
                            contentKeyValue.Key = subject.HasValue() ? templateHelper.GenerateHtml(item, appModel, true) : string.Format("{0} {1}", appModel.CardKey, appModel.CardDescription);

                            break;
                        // follower notification
                        case AlertTemplateType.FollowerNotification:
                            var followerModel = new AlertTypeAppNavAlertsTemplateModel();
                            followerModel.TheRecipient = Controller.UserContext.User;
                            followerModel.GeminiUrl = HttpHelper.GetWebsiteUrl();
                            followerModel.Version = GeminiVersion.Version;

                            followerModel.TheItemsUpdated.Add(theissue);
                            followerModel.TheItemsUpdated.Add(theissue);

                            contentKeyValue.Value = templateHelper.GenerateHtml(item, followerModel);
                            // Without a template subject, the fallback here yields "1 Gemini
                            // Updates".
                            contentKeyValue.Key = subject.HasValue() ? templateHelper.GenerateHtml(item, followerModel, true) : string.Format("{0} {1}", 1, "Gemini Updates");

                            break;
                        // breeze alert type, unlikely to be used other than confirming it works!
                        case AlertTemplateType.EmailAcknowledgement:
                        case AlertTemplateType.EmailReply:
                            var breezeModel = new AlertTypeBreezeTemplateModel();

                            breezeModel.NewUserAdded = true;
                            // These are fixed sample values for the new-user part of Breeze
                            // templates and are not taken from any real account.
                            breezeModel.NewUserName = "test@user.example";
                            breezeModel.NewUserPassword = "random password";

                            breezeModel.TheRecipient = Controller.UserContext.User;
                            breezeModel.GeminiUrl = HttpHelper.GetWebsiteUrl();
                            breezeModel.Version = GeminiVersion.Version;
                            breezeModel.TheItem = theissue;
                            breezeModel.Sender = Controller.UserContext.User;

                            // The bag ties the sample issue and its first comment together for
                            // Breeze templates that read from it; the Enquiry is a new empty one.
                            var theBag = new ProcessBag();
                            theBag.Enquiry = new Enquiry();
                            theBag.Issue = theissue;
                            theBag.Comment = theissue.Comments[0];

                            breezeModel.TheBag = theBag;

                            breezeModel.LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", NavigationHelper.GetIssueUrl(Controller.UserContext, theissue), "View", theissue.IssueKey);

                            contentKeyValue.Value = templateHelper.GenerateHtml(item, breezeModel);
                            contentKeyValue.Key = subject.HasValue() ? templateHelper.GenerateHtml(item, breezeModel, true) : string.Format("[{0}] - {1}", theissue.IssueKey, theissue.Title);

                            break;
                        case AlertTemplateType.Generic:
                            var singleModel = new AlertTypeGenericTemplateModel();
                            singleModel.GeminiUrl = HttpHelper.GetWebsiteUrl();
                            singleModel.LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", NavigationHelper.GetIssueUrl(Controller.UserContext, theissue), "View", theissue.IssueKey);
                            singleModel.TheItem = theissue;
                            singleModel.TheRecipient = Controller.UserContext.User;

                            singleModel.Version = GeminiVersion.Version;

                            contentKeyValue.Value = templateHelper.GenerateHtml(item, singleModel);

                            // Generic has no fallback subject, so without a template subject the
                            // preview shows only the body.
                            if (subject.HasValue())
                            {
                                contentKeyValue.Key = templateHelper.GenerateHtml(item, singleModel, true);
                            }
                            break;

                        // issue updated
                        case AlertTemplateType.WhenUpdated:
                            var individualModel = new AlertTypeIndividualTemplateModel();
                            individualModel.GeminiUrl = HttpHelper.GetWebsiteUrl();
                            individualModel.LinkViewItem = string.Format("<a href='{0}'>{1} {2}</a>", NavigationHelper.GetIssueUrl(Controller.UserContext, theissue), "View", theissue.IssueKey);
                            individualModel.TheItem = theissue;
                            individualModel.TheRecipient = Controller.UserContext.User;

                            individualModel.Version = GeminiVersion.Version;
                            
                            contentKeyValue.Value = templateHelper.GenerateHtml(item, individualModel);
                            // Without a template subject, the fixed subject is built from the
                            // issue key, type, the word "Updated" and the title.
                            contentKeyValue.Key = subject.HasValue() ? templateHelper.GenerateHtml(item, individualModel, true) : string.Format("[{0}] - {1} {2} ({3})", theissue.IssueKey, theissue.Type, "Updated", theissue.Title, theissue.IsClosed ? "Closed" : string.Empty);

                            break;
                        case AlertTemplateType.PasswordReset:
                            var passwordResetModel = new AlertTypePasswordResetModel();

                            // The reset link carries placeholder query data, since the preview
                            // creates no real reset request.
                            passwordResetModel.ResetUrl = Controller.UserContext.Url + "z=some_reset_data_here";
                            passwordResetModel.TheRecipient = Controller.UserContext.User;

                            passwordResetModel.GeminiUrl = HttpHelper.GetWebsiteUrl();
                            contentKeyValue.Value = templateHelper.GenerateHtml(item, passwordResetModel);
                            contentKeyValue.Key = subject.HasValue() ? templateHelper.GenerateHtml(item, passwordResetModel, true) : "Gemini Reset password";

                            break;
                    }

                    // When a subject exists, it is placed above the body under bold "Subject:" and
                    // "Body:" headings, all inside the returned HTML.
                    if (contentKeyValue.Key.HasValue())
                    {
                        contentKeyValue.Value = "<div class='bold'>Subject:</div><br/>" + contentKeyValue.Key + "<br/><br/><div class='bold'>Body:</div><br/>" + contentKeyValue.Value;
                    }
                    
                    return contentKeyValue.Value;
                }
                catch (Exception ex)
                {
                    return string.Format("{0}, {1}", ex.Message, ex.StackTrace);
                }
            }

            // Reached only when an existing id could not be loaded.
            return string.Empty;
        }

        /// <summary>
        /// strictly returns the content for the popup dialog editor
        /// </summary>
        public override string Editor()
        {
            _alerts = GeminiApp.Container.Resolve<IAlertTemplates>();

            // An id of 0 opens the editor for a new, unsaved template.
            int id = Controller.Request["id"].ToInt();

            var model = new SystemAlertTemplatesEditModel();

            if (id == 0)
            {
                var template = new AlertTemplate();
                template.Label = "Alert Template";
                template.Content = "Your HTML code for the template";

                var file = AppDomain.CurrentDomain.BaseDirectory + @"App_data\notifications";
                // The lookup finds the alert keyed "Created", so the path ends in
                // App_data\notifications\Created.html under the application base directory; First
                // throws if no alert has that key.
                var filePath = file + @"\" + Singleton<EmailAlertTemplateManager>.Instance.Alerts.Where(f => f.Key == "Created").First().Key + ".html";
                
                // When the file is missing, the placeholder content set above is kept.
                if (System.IO.File.Exists(filePath))
                {
                    var sr = new StreamReader(filePath);
                    template.Content = sr.ReadToEnd();
                }

                model.Template = new AlertTemplateDto(template);
            }
            else
            {
                model.Template = new AlertTemplateDto(_alerts.Get(id));
            }

            // Existing associations are passed as the selected values, so the multi-select opens
            // with the template's projects ticked.
            model.Projects = new MultiSelectList(Controller.ProjectManager.GetAll(), "Entity.Id", "Entity.Name", model.Template.Entity.GetAssociatedProjects());

            var manager = new LanguageManager(Controller.ProjectManager);

            var langs = manager.GetActive();

            // A "Default" entry is put first so that a template with no specific language still
            // has an option to select.
            langs.Insert(0, new LanguageDto(new Language() { Name = "Default" }));

            model.Languages = new SelectList(langs, "Entity.Id", "Display", model.Template.Entity.LanguageId);

            // Option values are the numeric enum values and the texts are the labels shown in the
            // type dropdown.
            var types = new Dictionary<int, string>();
            types.Add((int)AlertTemplateType.WhenCreated, "When Created");
            types.Add((int)AlertTemplateType.WhenResourced, "When Resourced");
            types.Add((int)AlertTemplateType.FollowerNotification, "Follower Notification");
            types.Add((int)AlertTemplateType.AppNavAlerts, "Workspace Alerts");
            types.Add((int)AlertTemplateType.EmailAcknowledgement, "Acknowledge Email (Breeze)");
            types.Add((int)AlertTemplateType.EmailReply, "Email Reply (Breeze)");
            types.Add((int)AlertTemplateType.WhenUpdated, "When Updated");
            types.Add((int)AlertTemplateType.PasswordReset, "Password Reset");
            types.Add((int)AlertTemplateType.Generic, "Generic");

            // The template's current type is preselected by its numeric value.
            model.Types = new SelectList(types, "Key", "Value", (int)model.Template.Entity.AlertType);

            // The view is rendered to a string and returned as the dialog content.
            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/System/Editors/AlertTemplate.cshtml", model);
        }
    }
}
