/*
 * Builds the view models for listing, adding and editing templated content, and saves the admin
 * form back to storage. Project choices throughout come from GetViewableProjects: admins get every
 * active project, while other users only get projects where they hold the ManageProject role.
 * GetModel joins each item's projects, areas and groups into comma-separated display text.
 * SaveContentFromForm reads the posted fields from the request and merges them with the existing
 * project links, so non-admins cannot drop projects they do not manage. It then creates or updates
 * through TemplatedContentManager and invalidates the cached copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Web.Mvc;

using Solvalix.Foundation.Commons.Core;
using GroupType = Solvalix.Gemini.Commons.Permissions.GroupType;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Web.Mvc.Razor;

using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons.System;
using Solvalix.Gemini.Commons.Meta;

using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models.Admin;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class TemplatedContentHelper
    {
        /// <summary>
        /// Returns the TemplateContentView model to be used for index display
        /// </summary>
        /// <param name="controller">BaseController</param>
        /// <param name="projectId">The id of the project for which this model should provide view data (null returns instance for all projects)</param>
        /// <returns></returns>
        public TemplatedContentViewModel GetModel(BaseController controller, int? projectId = null)
        {
            // Items are filtered in place when a project is given, so only content for that
            // project is listed and CanView is judged against that project.
            var model = new TemplatedContentViewModel();
            var allContent = controller.GeminiContext.TemplatedContent.GetAll();

            Project project = null;
            if (projectId != null)
            {
                allContent.RemoveAll(c => !c.IsForProject(projectId.Value));
                project = controller.ProjectManager.Get(projectId.Value).Entity;
            }

            foreach (var content in allContent)
            {
                var thing = new TemplatedContentViewModel.RecordModel();
                thing.Template = content;
                // Without a project, viewing needs the Admin group; with one, it needs
                // ManageProject on that project.
                thing.CanView = project == null
                                    ? controller.UserContext.PermissionsManager.IsInGroup(GroupType.Admin)
                                    : controller.UserContext.PermissionsManager.IsInRole(project, Roles.ManageProject);
                var viewableProjects = GetViewableProjects(controller);
                // Only projects the current user can view are named. When the item has no
                // projects, or none of them is viewable, the AllProjects text is shown instead.
                var projects = content.GetAssociatedProjects().Where(n => viewableProjects.Select(p => p.Entity.Id).Contains(n)).Select(p => controller.ProjectManager.Get(p).Entity.Name).ToList();
                // Aggregate joins the names pairwise, so ["A","B","C"] becomes "A, B, C"; the
                // areas and groups below are joined the same way.
                thing.ProjectDisplay = projects.Any() ? projects.Aggregate((p1, p2) => p1 += ", " + p2) : controller.GetResource(ResourceKeys.AllProjects);
                // Areas are shown by their enum names, unlike GetAreas, which labels Idea and
                // Issue with resource text.
                var areas = content.GetAssociatedAreas().Select(a => a.ToString()).ToList();
                thing.AreaDisplay = areas.Any()
                                        ? areas.Aggregate((a1, a2) => a1 += ", " + a2)
                                        : controller.GetResource(ResourceKeys.None);
                var groups = content.GetGroupsCanUse();
                
                var groupNames = groups.Select(g => controller.ProjectGroupManager.Get(g).Name).ToList();
                thing.GroupDisplay = groupNames.Any()
                                        ? groupNames.Aggregate((g1, g2) => g1 += ", " + g2)
                                        : controller.GetResource(ResourceKeys.None);
                
                model.TemplatedContent.Add(thing);
            }
            return model;
        }

        /// <summary>
        /// Returns a SystemTemplatedContentsEditModel for the Add (new) action
        /// </summary>
        /// <param name="controller">BaseController</param>
        /// <param name="currentArea">The currently area of the site where the templated content will be used. If this value is null, no area selections will be preselected.</param>
        /// <param name="projectId">The id of the project to which this item is associated. If the id is zero, the templated content applies to all projects</param>
        /// <returns></returns>
        public SystemTemplatedContentsEditModel GetAdd(BaseController controller, int? currentArea, int projectId = 0, bool isInPopup = false)
        {
            var content = new TemplatedContent();
            var model = new SystemTemplatedContentsEditModel();
            model.TemplatedContent = content;
            model.IsInPopup = isInPopup;
            // Set from the noadmin request value.
            model.NoAdmin = controller.Request["noadmin"].ToBool();

            // projectId is the only preselected value; it is matched against Entity.Id of the
            // viewable projects.
            model.Projects = new MultiSelectList(GetViewableProjects(controller), "Entity.Id", "Entity.Name", new[] { projectId });
            model.ProjectId = projectId;

            model.CurrentArea = currentArea;
            // Issue and Idea preselect both of those areas, Breeze preselects only itself, and a
            // null or any other area preselects nothing.
            switch (currentArea ?? 0)
            {
                case (int)ETemplateAssociatedAreas.Issue :
                case (int)ETemplateAssociatedAreas.Idea :
                    model.Areas = GetAreas(new[] { (int)ETemplateAssociatedAreas.Issue, (int)ETemplateAssociatedAreas.Idea }, controller);
                    break;
                case (int)ETemplateAssociatedAreas.Breeze:
                    model.Areas = GetAreas(new[] { (int)ETemplateAssociatedAreas.Breeze }, controller);
                    break;
                default :
                    model.Areas = GetAreas(new int[] {}, controller);
                    break;
            }
            
            // New content starts with the group whose id equals the GroupType.User value already
            // selected.
            model.Groups = GetGroups(new[] { (int)GroupType.User}, controller);
            
            return model;
        }

        /// <summary>
        /// Gets a multiselectlist of project groups for user selections
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="selected"></param>
        /// <returns></returns>
        private IEnumerable<SelectListItem> GetGroups(IEnumerable<int> selected, BaseController controller)
        {
            // Lists every project group, with the ids in selected marked as chosen.
            var manager = new ProjectGroupManager(controller.IssueManager);
            var multiselectList = new MultiSelectList(manager.GetAll(), "Id", "Name", selected.ToArray());
            return multiselectList;
        }

        /// <summary>
        /// Returns a SystemTemplatedContentsEditModel object for the Edit (details) action
        /// </summary>
        /// <param name="controller">The originating BaseController</param>
        /// <param name="id">The id of the TemplatedContent being edited.</param>
        /// <returns></returns>
        public SystemTemplatedContentsEditModel GetEdit(BaseController controller, int id)
        {
            var model = new SystemTemplatedContentsEditModel();
            model.TemplatedContent = controller.GeminiContext.TemplatedContent.Get(id);
            // Areas and groups are preselected from the stored item; projects it is tied to but
            // the user cannot view are left out of the list.
            model.Areas = GetAreas(model.TemplatedContent.GetAssociatedAreas().Cast<int>(), controller);
            model.Groups = GetGroups(model.TemplatedContent.GetGroupsCanUse(), controller);

            var availableProjects = GetViewableProjects(controller);
            model.Projects = new MultiSelectList(availableProjects, "Entity.Id", "Entity.Name", model.TemplatedContent.GetAssociatedProjects());

            return model;
        }

        private static List<ProjectDto> GetViewableProjects(BaseController controller)
        {
            var availableProjects = controller.ProjectManager.GetActive();
            if (!controller.PermissionsManager.IsInGroup(GroupType.Admin))
                availableProjects.RemoveAll(p => !controller.PermissionsManager.IsInRole(p.Entity, Roles.ManageProject));
            return availableProjects;
        }

        private MultiSelectList GetAreas(IEnumerable<int> selected, BaseController controller)
        {
            // The three areas offered, with the enum value as the option value ("First") and the
            // label as text ("Second"). Breeze uses its enum name, Idea the Description resource
            // and Issue the Comment resource.
            var availableAreas = new List<PairBag<int, string>> 
                                 {
                                    new PairBag<int, string>((int)ETemplateAssociatedAreas.Breeze, ETemplateAssociatedAreas.Breeze.ToString()),
                                    new PairBag<int, string>((int)ETemplateAssociatedAreas.Idea, controller.GetResource(ResourceKeys.Description)), 
                                    new PairBag<int, string>((int)ETemplateAssociatedAreas.Issue, controller.GetResource(ResourceKeys.Comment))
                                 };
            var multiselectList = new MultiSelectList(availableAreas, "First", "Second", selected.ToArray());
            return multiselectList;
        }

        public TemplatedContent SaveContentFromForm(BaseController controller)
        {
            // An id of 0 means a new item; any other id loads the stored entity, whose fields are
            // then overwritten from the form.
            var id = controller.Request["id"].ToInt();
            var content = id == 0 ? new TemplatedContent() : controller.TemplatedContentManager.Get(id).Entity;
            
            content.Name = controller.Request["Name"];
            content.Response = controller.Request["Response"];

            // Posted as a comma-separated list of project ids.
            var projects = controller.Request["Project"].ToIntList(',');

            if (!controller.PermissionsManager.IsInGroup(GroupType.Admin))
            {
                //allow the users to manage other projects as well
                var assignedProjects = content.GetAssociatedProjects();
                var assignedCount = assignedProjects.Count;
                // After this, assignedProjects holds only the existing links the user cannot
                // manage. Those links are appended to the submitted list, so a non-admin can
                // neither remove nor add projects outside their ManageProject role. For example,
                // if the item has {1,2}, the user manages 1 and 3 and posts {1,3}, the result is
                // {1,3,2}.
                assignedProjects.RemoveAll(p => controller.PermissionsManager.IsInRole(controller.Cache.Projects.Get(p), Roles.ManageProject));
                projects.RemoveAll(p => !controller.PermissionsManager.IsInRole(controller.Cache.Projects.Get(p), Roles.ManageProject));
                projects.AddRange(assignedProjects);

                // A non-admin must end with at least one project, otherwise the content would
                // apply to all projects, and may not edit content tied only to projects they cannot
                // manage.
                if (!projects.Any() || (assignedCount > 0 && assignedProjects.Count == assignedCount))
                    throw new SecurityException("No permissions for saving this templated content");
            }

            // Distinct drops repeated ids before they are stored.
            content.SetAssociatedProjects(projects.Distinct().ToList());
            // Area ids are cast straight to ETemplateAssociatedAreas.
            var areas = controller.Request["Area"].ToIntList(',').Select(a => (ETemplateAssociatedAreas)a);
            content.SetAssociatedAreas(areas);

            var groups = controller.Request["Group"].ToIntList(',');
            content.SetGroupsCanUse(groups);
            
            // Create supplies the new id, which is copied back so the returned item and the cache
            // invalidation below carry it.
            if (content.Id == 0)
                content.Id = controller.TemplatedContentManager.Create(content).Id;
            else
            {
                controller.TemplatedContentManager.Update(content);
                // Only an existing item can have a Razor cache entry, stored under "canned-" plus
                // its id.
                RazorCacheManager.Instance.RemoveFromCache("canned-" + id);
            }
            // Runs for both new and updated items, after the data is written.
            controller.Cache.TemplateContentCache.Invalidate(content);
            return content;
        }
    }
}
