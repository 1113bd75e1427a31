/*
 * Serves project-level MVC pages and a POST action that creates projects, all drawing the current
 * user, project, card and caches from the base controller. Two custom-page actions render the
 * shared Custom view, with the caption and HTML supplied by the app manager. The projects page
 * groups active projects by label. The documents page lists folders for the current project.
 * Wizard creates a project from a template and seeds it with components, versions and, when
 * needed, a group membership. It then invalidates the project caches, sets the session issue
 * filter and, for the help desk template, prepares the mailbox setup, then returns the URL to open
 * as JSON.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Engine;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Mailer;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace Solvalix.Gemini.Controllers
{
    /// <summary>
    /// Request validation is switched off for every action and output caching is disabled, so each
    /// page is rendered per request.
    /// </summary>
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = OutputCacheLocation.None)]
    public class ProjectsController : BaseViewController
    {
        /// <summary>
        /// Compared with a new project's template id: a match skips version seeding and triggers
        /// the mailbox, queue and reply-option setup at the end of Wizard.
        /// </summary>
        private const int HelpDeskTemplateId = 12;

        /// <summary>
        /// Key under which Wizard reads the reply options from, and writes them back to, the global
        /// configuration widget store.
        /// </summary>
        private const string BreezeReplyOptionsKey = "4192EAA7-9D09-4E36-97C3-64FCE039EDB4";

        [GeminiPageType(Commons.ProjectTemplatePageType.None)]
        public ActionResult GetCustom(string controlId)
        {
            var model = GetModel<CustomPageModel>(new HeaderTextItem(Infrastructure.Apps.AppManager.Instance.PageWidgetsCaption(this, UserContext, GeminiContext, Cache, CurrentProject, CurrentCard, string.Empty, controlId)));

            model.ControlId = controlId;
            model.Html = Infrastructure.Apps.AppManager.Instance.PageWidgetsContent(this, UserContext, GeminiContext, Cache, CurrentProject, CurrentCard, string.Empty, controlId);

            return View("Custom", model);
        }

        /// <summary>
        /// The app is resolved from key and URL, and the user is sent away before any rendering if
        /// the permission set manager denies it; the caption and content are looked up by the
        /// control GUID, while the view receives the control URL as ControlId.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.None)]
        public ActionResult GetCustomNew(string appKey, string appUrl)
        {
            var app = Infrastructure.Apps.AppManager.Instance.GetPageApp(appKey, appUrl);

            if (!PermissionSetManager.CanSeeApp(app))
                return GoAway();

            var model = GetModel<CustomPageModel>(new HeaderTextItem(Infrastructure.Apps.AppManager.Instance.PageWidgetsCaption(this, UserContext, GeminiContext, Cache, CurrentProject, CurrentCard, string.Empty, app.AppControlGuid)));

            model.AppId = app.AppKey;
            model.ControlId = app.AppControlUrl;
            model.Html = Infrastructure.Apps.AppManager.Instance.PageWidgetsContent(this, UserContext, GeminiContext, Cache, CurrentProject, CurrentCard, string.Empty, app.AppControlGuid);

            return View("Custom", model);
        }

        [GeminiPageType(ProjectTemplatePageType.AllProjects)]
        public ActionResult Projects()
        {
            var model = GetModel<AllProjectsModel>(new HeaderTextItem(GetResource(ResourceKeys.Projects)));

            var labels = ProjectLabelManager.GetAll();
            // The extra label with Id 0 is appended after the real labels, so its bag is listed
            // last and collects projects that have no label.
            labels.Add(new ProjectLabelDto { Entity = new ProjectLabel { Name = GetResource(ResourceKeys.Other), Id = 0 } });

            var projects = ProjectManager.GetActive();

            //help desk - go to his first project
            if (PermissionsManager.IsHelpdeskUser() && projects.Count > 0)
                return Redirect(NavigationHelper.GetProjectPageUrl(projects[0], ProjectTemplatePageType.Issues));

            // This counts every project GetActive returned, while each bag below drops archived
            // ones, so the bag counts can sum to less than this total.
            model.TotalProjectsCount = projects.Count;

            foreach (var label in labels)
            {
                var bag = new AllProjectsModel.LabelBag();

                bag.Label = label.Entity.Name;

                // Example: for projects A (label 5), B (no label) and C (no label, archived), the
                // label 5 bag holds A, the Id 0 bag holds B, and C falls in no bag.
                if (label.Entity.Id == 0)
                    bag.TheProjects = projects.FindAll(p => (p.Entity.LabelId == null && !p.Entity.Archived));
                else
                    bag.TheProjects = projects.FindAll(p => ((p.Entity.LabelId == label.Entity.Id || (p.Entity.LabelId == null && label.Entity.Id == 0)) && !p.Entity.Archived));

                bag.NumberOfProjects = bag.TheProjects.Count;

                model.Labels.Add(bag);
            }

            LogProjectAudit(AreaVisibility.Summary, UserAction.View);

            return View(model);
        }

        [GeminiPageType(ProjectTemplatePageType.Documents)]
        public ActionResult Documents()
        {
            // The area check runs before the model is built; folders are editable only for users
            // in the Admin role on the current project.
            if (!CanSeeProjectArea(AreaVisibility.Documents))
                return GoAway();

            var model = GetModel<DocumentsModel>(new HeaderTextItem(GetResource(ResourceKeys.Documents), GetCurrentProjectAuthorityUrl(ProjectTemplatePageType.Documents)));

            model.FolderList = ProjectDocumentManager.GetFolders(CurrentProject.Entity.Id);
            model.ReadOnly = !PermissionsManager.IsInRole(CurrentProject.Entity, Roles.Admin);

            return View(model);
        }

        /// <summary>
        /// Creates a project from the posted template id with fixed defaults: private assignment
        /// modes, the current user as lead, and no label or permission set. It seeds the project
        /// and answers with JSON carrying the URL to open next.
        /// </summary>
        [HttpPost]
        public ActionResult Wizard(int id, int projectId, string code, string name, string description)
        {
            Project project = new Project();

            project.Code = code;
            // When no description is posted, a generated one naming the current user's full name
            // is used.
            project.Description = description ?? "New project created by " + CurrentUser.Fullname;
            project.Name = name;
            project.TemplateId = id;
            project.Color = "#562366";
            project.LeadId = CurrentUser.Entity.Id;
            project.LabelId = null;
            project.PermissionId = null;
            project.ResourceAssignmentMode = AssignmentMode.Private;
            project.ComponentAssignmentMode = AssignmentMode.Private;

            //create the project
            ProjectDto projectDto = ProjectManager.Create(project);

            //setup project meta data 
            string componentName = this.UserContext.ResourceManager.GetResource(projectDto.Template.TemplateKey, this.CurrentUser.Entity.Culture, ResourceKeys.Component);

            // Base names for components and versions come from the new project's template
            // resources in the user's culture.
            string versionName = this.UserContext.ResourceManager.GetResource(projectDto.Template.TemplateKey, this.CurrentUser.Entity.Culture, ResourceKeys.Version);

            ComponentManager compMan = new ComponentManager(this.IssueManager); VersionManager verMan = new VersionManager(this.IssueManager);

            // Runs for x = 1, 2 and 3; with a base name "Version" this yields "Version 1" to
            // "Version 3" as both label and name, and each component is led by the current user.
            for (int x = 1; x < 4; x++)
            {
                var component = new Component();
                component.ProjectId = projectDto.Entity.Id;
                component.Name = componentName + ' ' + x;
                component.Description = "Default";
                component.Lead = CurrentUser.Entity.Id;
                compMan.Create(component);

                if (projectDto.Entity.TemplateId != HelpDeskTemplateId)
                {
                    var version = new Solvalix.Gemini.Commons.Entity.Version();
                    version.ProjectId = projectDto.Entity.Id;
                    version.Label = versionName + ' ' + x;
                    version.Name = versionName + ' ' + x;
                    VersionManager.Create(version);
                }
            }

            //onboarding - grant fullmembers access to new project
            if (projectDto.Entity.PermissionId.GetValueOrDefault() != (int)RoleDefaults.ProjectPermissions.Default)
            {
                var permission = PermissionSetManager.Get(projectDto.Entity.PermissionId.GetValueOrDefault());
                var fullmemberRole = permission.Entity.GetRoles().Find(r => r.Role == (int)Role.Users && r.MemberId != (int)RoleDefaults.ProjectGroups.Guests
                     && r.MemberId != (int)RoleDefaults.ProjectGroups.Members && r.MemberId != (int)RoleDefaults.ProjectGroups.Administrators);

                if (fullmemberRole != null && fullmemberRole.MemberId != (int)RoleDefaults.ProjectGroups.Administrators
                    && fullmemberRole.MemberId != (int)RoleDefaults.ProjectGroups.Members && fullmemberRole.MemberId != (int)RoleDefaults.ProjectGroups.Guests)
                {
                    var group = ProjectGroupManager.Get(fullmemberRole.MemberId);
                    ProjectGroupManager.CreateMembership(new ProjectGroupMembership { ProjectGroupId = group.Id, UserId = CurrentUser.Entity.Id, ProjectId = projectDto.Entity.Id });
                }
            }

            // Invalidated after the components and membership are written, so later reads include
            // the new project and its group membership.
            Cache.Projects.Invalidate();
            Cache.ProjectGroups.Invalidate();

            // Replaces session filter slot 0 with one scoped to the current user and the new
            // project.
            HttpSessionManager.SetFilter(0, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, projectDto.Entity.Id));

            //help desk signup
            string HomePageUrl = projectDto.HomePageUrl;
            // For the help desk template, the returned URL becomes the configuration page, and the
            // session is primed so that page opens on the Mailbox sub-tab of the Breeze tab.
            if (project.TemplateId == HelpDeskTemplateId)
            {
                //force open mailbox settings
                HttpSessionManager.Set("Breeze", SessionKey.ConfigureTab);
                HttpSessionManager.Set("Mailbox", SessionKey.ConfigureSubTab);

                HomePageUrl = UserContext.Url + "configure?message=Setup your mailbox&action=system-options-add";

                //set a default queue
                if (QueueManager.GetAll().Count == 0)
                {
                    // A Default queue is created only when no queue exists at all, across all
                    // projects, and it is tied to the new project.
                    var queue = new EnquiryQueue();
                    queue.Description = "Default";
                    queue.Name = "Default";
                    queue.UserId = UserContext.User.Entity.Id;
                    queue.ProjectId = projectDto.Entity.Id;
                    queue.Color = "#000";
                    QueueManager.Create(queue);
                }

                // There are three outcomes. Stored options with an empty email list get the user's
                // address added. Missing options, or a null value, are replaced by new options
                // holding that address. Options that already list emails are left unchanged.
                var breeze = GeminiContext.GlobalConfigurationWidgetStore.Get<BreezeReplyOptions>(BreezeReplyOptionsKey);

                // send auto-reply for enquiries from the user's email when none is configured yet
                if (breeze != null && breeze.Value != null && breeze.Value.Emails.Count == 0)
                {
                    breeze.Value.Emails.Add(new BreezeReplyOptions.BreezeEmailProjects { Email = UserContext.User.Entity.Email, UseUserFullname = true, Active = true });
                    GeminiContext.GlobalConfigurationWidgetStore.Save(BreezeReplyOptionsKey, breeze.Value);
                }
                else if (breeze == null || breeze.Value == null)
                {
                    breeze = new GlobalConfigurationWidgetData<BreezeReplyOptions>();
                    breeze.Value = new BreezeReplyOptions();
                    breeze.Value.Emails.Add(new BreezeReplyOptions.BreezeEmailProjects { Email = UserContext.User.Entity.Email, UseUserFullname = true, Active = true });
                    GeminiContext.GlobalConfigurationWidgetStore.Save(BreezeReplyOptionsKey, breeze.Value);
                }

                // send an email to the current user
                var body =  "Your project '{0}' has been created.\n\nNow you need to setup a mailbox using the following instructions: \n" +
                    "http://docs.tracker.example/listening-to-mailboxes/ \n\n" +
                    "You can read all about how ticketing in Gemini works using the link below:\n" +
                    "http://docs.tracker.example/breeze-email-ticketing/\n\n" +
                    "If you are not responsible for this setup please forward these details to your IT administrator.\n\n" +
                    "Gemini Tracker\n{1}\n";

                // {0} takes the new project's name and {1} the site URL.
                body = string.Format(body, projectDto.Entity.Name, UserContext.Url);

                string error;
                // The error text reported by the send is not used further; the JSON success below
                // is returned either way.
                EmailHelper.Send(Config, "Gemini Service Desk & Ticketing setup", body, UserContext.User.Entity.Email, UserContext.User.Fullname, false, out error);
            }

            // Carries the project's home page URL, or the configuration URL when the help desk
            // template was chosen.
            return JsonSuccess(HomePageUrl);
        }
    }
}
