/*
 * Serves the admin projects screen. It lists every project, reads and saves single grid cells,
 * renders the add/edit form and the "move to another template" form, and saves both. Editor and
 * SaveData both branch on the request's "mode" value: "move" goes to GetViewForMove and
 * SaveMoveData, and anything else goes to the edit path. Saving a move carries the project over
 * from one template to another. Issues are remapped with source-to-target id pairs posted by the
 * form, navigation card filters are also remapped with those pairs, and mailboxes and default
 * values are remapped by matching labels in the target template. All data and services are reached
 * through Controller and its current request.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Admin
{
    public class ProjectsProjectsModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Loads every project from the context and converts the whole set to DTOs for the list
        /// model.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            var model = new ProjectsProjectsModel();
            var projects = Controller.GeminiContext.Projects.GetAll();
            model.Projects = Controller.ProjectManager.Convert(projects);
            return model;
        }

        /// <summary>
        /// Maps a column name, compared case-insensitively, to display text. Archived and ReadOnly
        /// show the "Yes" resource when true and an empty string when false, so false cells render
        /// blank. LabelId shows the converted DTO's Label text rather than the numeric id. Any
        /// other name falls through to the base class.
        /// </summary>
        protected string GetValue(Project entity, string property)
        {
            if (string.Compare(property, "Archived", true) == 0)
            {
                if (!entity.Archived)
                    return string.Empty;
                return Controller.GetResource(ResourceKeys.Yes);
            }
            if (string.Compare(property, "ReadOnly", true) == 0)
            {
                if (!entity.ReadOnly)
                    return string.Empty;
                return Controller.GetResource(ResourceKeys.Yes);
            }
            if (string.Compare(property, "Name", true) == 0)
                return entity.Name;
            if(string.Compare(property, "LabelId", true) == 0)
            {
                return Controller.ProjectManager.Convert(entity).Label;
            }
            return base.GetValue(entity, property);
        }

        /// <summary>
        /// For LabelId, returns an object-literal string listing the options for an inline editor,
        /// plus the current selection. Example: labels {3:"A's"} and a project with no label give
        /// {'0':'No Label','3':'A\'s','selected': '0'}. Any other property returns the base class's
        /// value directly.
        /// </summary>
        public override string GetProperty(int id, string property)
        {
            Project project = Controller.GeminiContext.Projects.Get(id);
            if (string.Compare(property, "LabelId", true) == 0)
            {
                var labels = Controller.Cache.ProjectLabels.GetAll();
                // The id 0 entry stands for "no label"; SaveProperty turns a posted "0" back into
                // null.
                labels.Insert(0, new ProjectLabel() { Id = 0, Name = "No Label" });
                StringBuilder sb = new StringBuilder("{");
                foreach (var label in labels)
                    sb.AppendFormat("'{0}':'{1}',", label.Id, (label.Name ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'"));
                // The doubled brace in the format string emits one closing brace; a project
                // without a label reports 0 as selected.
                sb.AppendFormat("'selected': '{0}'}}", project.LabelId.HasValue ? project.LabelId.Value : 0);
                return sb.ToString();
            }
            return base.GetValue(project, property);
        }

        /// <summary>
        /// Saves one inline-edited cell. It loads the project, normalises the value, sets the
        /// property, updates through ProjectManager, and returns the display text of the updated
        /// entity via the local GetValue.
        /// </summary>
        public override string SaveProperty(int id, string property, string value)
        {
            Project project = Controller.GeminiContext.Projects.Get(id);
            // "0" is the "No Label" option from GetProperty and is stored as null.
            if (string.Compare(property, "LabelId", true) == 0 && value == "0")
                value = null;
            // Codes are capped at 10 characters, e.g. "ABCDEFGHIJKL" becomes "ABCDEFGHIJ".
            if (string.Compare(property, "Code", true) == 0 && value.Length > 10)
                value = value.Substring(0, 10);
            SetValue(project, property, value, false);
            return GetValue(Controller.ProjectManager.Update(project).Entity, property);
        }

        /// <summary>
        /// Renders the editor for a new project around an empty Project entity. Permissions, labels
        /// (with a "None" entry added by ProjectHelper), templates and users populate the
        /// dropdowns, and nothing is preselected.
        /// </summary>
        public override string Add()
        {
            var dto = new ProjectDto();
            dto.Entity = new Project();

            var model = new ProjectsProjectsEditModel
            {
                Project = dto,
                PermissionList = new SelectList(Controller.PermissionSetManager.GetAll(), "Entity.Id", "Entity.Name"),
                LabelList = new SelectList(ProjectHelper.AddEmptyLabel(Controller.ProjectLabelManager.GetAll(), Controller.GetResource(ResourceKeys.None)).Select(l => l.Entity), "Id", "Name"),
                Templates = new SelectList(Controller.ProjectTemplateManager.GetAll(), "Id", "Name")
            };

            // When more than 100 cached users are active, 100 is passed as the second argument;
            // otherwise 0 is passed. Users with ids -1 and -2 are excluded from the list.
            var users = Controller.UserManager.GetActiveUsers(false,
                (Controller.Cache.Users.FindAll(u => u.Active).Count > 100
                    ? 100
                    : 0)
                )
                .Select(p => p.Entity).Where(u => u.Id != -1 && u.Id != -2).ToList();

            // Truncate list if too long
            if (users.Count > 100)
                users = users.Take(100).ToList();

            model.Users = new SelectList(users, "Id", "FullName");

            // Both assignment dropdowns offer the same two modes, Resource and Component.
            var assignments = new List<AssignmentMode>(2);
            assignments.Add(AssignmentMode.Resource);
            assignments.Add(AssignmentMode.Component);

            model.ComponentAssignmentMode = new SelectList(assignments);
            model.ResourceAssignmentMode = new SelectList(assignments);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Projects/Editors/Project.cshtml", model);
        }

        /// <summary>
        /// Reads the project from the "Id" request value and chooses the form: "move" renders the
        /// template move form, and any other mode renders the edit form.
        /// </summary>
        public override string Editor()
        {
            int id = Controller.Request["Id"].ToInt();
            var project = Controller.ProjectManager.Get(id);
            string mode = Controller.Request["mode"];
            if(mode == "move")
                return GetViewForMove(project);
            return GetViewForEdit(project);
        }

        /// <summary>
        /// Performs the save that matches the editor mode, then returns whatever the base class
        /// returns.
        /// </summary>
        public override object SaveData()
        {
            string mode = Controller.Request["mode"];
            if (mode == "move")
                SaveMoveData();
            else
                SaveEditData();
            return base.SaveData();
        }

        public override string DeleteMessage(int id)
        {
            var project = Controller.ProjectManager.Get(id);
            // The confirmation text names the project being deleted.
            return string.Format("Delete project: {0}?", project.Entity.Name);
        }

        public override string DeleteAction(int id)
        {
            // The project is deleted through ProjectManager before the base class's result is
            // returned.
            Controller.ProjectManager.Delete(id);
            return base.DeleteAction(id);
        }

        /// <summary>
        /// Builds the edit form for an existing project, with each dropdown preselected to the
        /// project's current value.
        /// </summary>
        private string GetViewForEdit(ProjectDto project)
        {
            // The limit flag also decides below whether the lead needs to be fetched separately.
            bool limit = Controller.Cache.Users.FindAll(u => u.Active).Count > 100;
            var untruncatedUsers = Controller.UserManager.GetActiveUsers(false, limit ? 100 : 0);

            // Truncate list if too long
            var users = new List<User>();
            // Skips ids -1 and -2. Because the count is checked before adding, up to 101 users are
            // taken. After that only the project's lead is still added, so the current lead stays
            // selectable.
            foreach (var untruncatedUser in untruncatedUsers)
            {
                if (untruncatedUser.Entity.Id != -1 && untruncatedUser.Entity.Id != -2)
                    if (users.Count <= 100 || untruncatedUser.Entity.Id == project.Entity.LeadId)
                        users.Add(untruncatedUser.Entity);
            }
            // Fetch assigned lead as User and add to select list
            if (project.Entity.LeadId == -1)
            {
                // A lead id of -1 is excluded by the loop above, so that user is fetched on its
                // own and appended so the selection can show it.
                var lead = Controller.UserManager.Get(project.Entity.LeadId);
                if (lead != null)
                    users.Add(lead.Entity);
            }
            // When the user list was limited and the lead was not among the fetched users, the
            // lead is fetched and appended so the preselected value exists in the list.
            if (limit && project.Entity.LeadId > 0 && users.Find(u => u.Id == project.Entity.LeadId) == null)
            {
                var lead = Controller.UserManager.Get(project.Entity.LeadId);
                if (lead != null)
                    users.Add(lead.Entity);
            }

            // OrderBy("Text") sorts the users, permissions and templates by their display text.
            // The label list keeps the order produced by AddEmptyLabel.
            var model = new ProjectsProjectsEditModel
            {
                Project = project,
                Users = new SelectList(users, "Id", "FullName", project.Entity.LeadId).OrderBy("Text"),
                PermissionList = new SelectList(Controller.PermissionSetManager.GetAll(),
                    "Entity.Id", "Entity.Name", project.Entity.PermissionId).OrderBy("Text"),

                LabelList = new SelectList(ProjectHelper.AddEmptyLabel(Controller.ProjectLabelManager.GetAll(), Controller.GetResource(ResourceKeys.None)).Select(l => l.Entity), "Id", "Name", project.Entity.LabelId),
                Templates = new SelectList(Controller.ProjectTemplateManager.GetAll(), "Id", "Name", project.Entity.TemplateId).OrderBy("Text")
            };

            var assignments = new List<AssignmentMode>(2);
            assignments.Add(AssignmentMode.Resource);
            assignments.Add(AssignmentMode.Component);

            // Each dropdown is preselected with the project's stored assignment mode.
            model.ComponentAssignmentMode = new SelectList(assignments, project.Entity.ComponentAssignmentMode);
            model.ResourceAssignmentMode = new SelectList(assignments, project.Entity.ResourceAssignmentMode);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Projects/Editors/Project.cshtml", model);
        }

        /// <summary>
        /// Builds the move form. Source lists come from the project's current template, and target
        /// lists are dropdowns for the chosen target template, so the view can pair each source
        /// item with a target item.
        /// </summary>
        private string GetViewForMove(ProjectDto project)
        {
            var model = new ProjectsProjectsTemplateModel();
            // The "other" request value picks the target. 0 falls back to the first template other
            // than the current one, and stays 0 when no other template exists.
            var targetTemplateId = Controller.Request["other"].ToInt();
            // The project's own template is removed from the choices, so a move always offers a
            // different template.
            var templatesFilter = Controller.ProjectTemplateManager.GetAll().FindAll(p => p.Id != project.Template.Id);
            if(targetTemplateId == 0 && templatesFilter.Count > 0)
                targetTemplateId = templatesFilter[0].Id;

            model.Project = project;
            model.Templates = new SelectList(templatesFilter, "Id", "Name", targetTemplateId);
            model.SourceCustomField = Controller.CustomFieldManager.GetProjectCustomFields(project.Entity, CustomField.UsedInType.Issue, false);
            model.SourceLink = Controller.MetaManager.LinkTypeGetAll(project.Template.Id);
            model.SourcePriority = Controller.MetaManager.PriorityGetAll(project.Template.Id);
            model.SourceResolution = Controller.MetaManager.ResolutionGetAll(project.Template.Id);
            model.SourceSeverity = Controller.MetaManager.SeverityGetAll(project.Template.Id);
            model.SourceStatus = Controller.MetaManager.StatusGetAll(project.Template.Id);
            model.SourceTime = Controller.MetaManager.TimeTypeGetAll(project.Template.Id);
            model.SourceType = Controller.MetaManager.TypeGetAll(project.Template.Id);

            // Link types and time types bind "Id"/"Label" directly, while the other target lists
            // bind through "Entity.", matching the different item shapes each manager returns.
            model.TargetCustomField = new SelectList(Controller.CustomFieldManager.GetTemplateCustomFields(targetTemplateId), "Entity.Id", "Entity.Name");
            model.TargetLink = new SelectList(Controller.MetaManager.LinkTypeGetAll(targetTemplateId), "Id", "Label");
            model.TargetPriority = new SelectList(Controller.MetaManager.PriorityGetAll(targetTemplateId), "Entity.Id", "Entity.Label");
            model.TargetResolution = new SelectList(Controller.MetaManager.ResolutionGetAll(targetTemplateId), "Entity.Id", "Entity.Label");
            model.TargetSeverity = new SelectList(Controller.MetaManager.SeverityGetAll(targetTemplateId), "Entity.Id", "Entity.Label");
            model.TargetStatus = new SelectList(Controller.MetaManager.StatusGetAll(targetTemplateId), "Entity.Id", "Entity.Label");
            model.TargetTime = new SelectList(Controller.MetaManager.TimeTypeGetAll(targetTemplateId), "Id", "Label");
            model.TargetType = new SelectList(Controller.MetaManager.TypeGetAll(targetTemplateId), "Entity.Id", "Entity.Label");
            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/Projects/Editors/Template.cshtml", model);
        }

        /// <summary>
        /// Saves the add/edit form. An "Id" of 0 creates a new project; otherwise the existing
        /// entity is loaded and updated in place.
        /// </summary>
        private void SaveEditData()
        {
            int id = Controller.Request["Id"].ToInt();
            var project = id == 0 ? new Project() : Controller.ProjectManager.Get(id).Entity;

            int originallyAssignedTemplate = project.TemplateId;

            // The code is capped at 10 characters with ToMax, the same limit SaveProperty applies.
            project.Code = Controller.Request["ProjectCode"];
            if (project.Code.Length > 10)
                project.Code = project.Code.ToMax(10);
            project.Name = Controller.Request["ProjectName"];
            project.Description = Controller.Request["ProjectDescription"];
            project.Color = Controller.Request["Color"];
            
            // A posted 0 means "no permission set" and is stored as null.
            project.PermissionId = Controller.Request["Permissions"].ToInt();
            if (project.PermissionId == 0)
                project.PermissionId = null;

            // Resource is the fallback passed to ToEnum for both assignment modes.
            project.ComponentAssignmentMode = Controller.Request["ComponentAssignment"].ToEnum(AssignmentMode.Resource);
            project.ResourceAssignmentMode = Controller.Request["ResourceAssignment"].ToEnum(AssignmentMode.Resource);

            // Any label id that is not positive clears the label.
            var labelid = Controller.Request["ProjectLabel"].ToInt();
            project.LabelId = labelid > 0 ? labelid : (int?)null;
            // The lead is only overwritten when a positive id is posted, so posting 0 keeps the
            // existing lead.
            int leadid = Controller.Request["ProjectLead"].ToInt();
            if (leadid > 0)
                project.LeadId = leadid;

            // The template is read only when creating; for existing projects, template changes go
            // through the move path.
            if (id == 0)
            {
                project.TemplateId = Controller.Request["SelectedTemplate"].ToInt();
                Controller.ProjectManager.Create(project);
            }
            else
            {
                // If template changed, track
                if (originallyAssignedTemplate != project.TemplateId)
                    project.Options.PreviousTemplates.Insert(0, originallyAssignedTemplate);
                Controller.ProjectManager.Update(project);
            }
        }

        /// <summary>
        /// Saves a template move. It builds a ProjectTemplateMove from the form, records the old
        /// template, switches and updates the project, then moves the issues. After that it remaps
        /// mailboxes, navigation card filters and default values to the target template.
        /// </summary>
        private void SaveMoveData()
        {
            /*
             *  1) Move Issues
             *  2) Update Cards
             *  3) Update Default Values
             */
            int id = Controller.Request["id"].ToInt();
            // Id of the template the project is moving to, as chosen in the move form.
            int targetTemplateId = Controller.Request["SelectedTemplate"].ToInt();

            var project = Controller.ProjectManager.Get(id).Entity;

            // Collects (source id, target id) pairs for each kind of item, used for moving issues
            // and rewriting card filters.
            var move = new ProjectTemplateMove();
            move.ProjectId = project.Id;
            // Parse form values
            foreach (string key in Controller.Request.Form.Keys)
            {
                // Each form key holds a source id after its prefix, and its value holds the target
                // id; e.g. "type-12"="34" gives the pair (12,34). Pairs where either side is 0 or
                // less are dropped, which includes unmapped selections.
                if (key.StartsWith("type-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("type-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.Type.Add(new Pair<int, int>(src, tgt));
                }
                if (key.StartsWith("priority-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("priority-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.Priority.Add(new Pair<int, int>(src, tgt));
                }
                if (key.StartsWith("severity-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("severity-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.Severity.Add(new Pair<int, int>(src, tgt));
                }
                if (key.StartsWith("resolution-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("resolution-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.Resolution.Add(new Pair<int, int>(src, tgt));
                }
                if (key.StartsWith("status-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("status-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.Status.Add(new Pair<int, int>(src, tgt));
                }
                if (key.StartsWith("link-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("link-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.LinkType.Add(new Pair<int, int>(src, tgt));
                }
                if (key.StartsWith("time-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("time-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.TimeType.Add(new Pair<int, int>(src, tgt));
                }
                // Custom field pairs are collected the same way and used below to rewrite
                // cross-template custom field keys in card filters.
                if (key.StartsWith("customfield-", StringComparison.InvariantCulture))
                {
                    int src = key.Replace("customfield-", "").ToInt();
                    int tgt = Controller.Request.Form[key].ToInt();
                    if (src > 0 && tgt > 0)
                        move.CustomField.Add(new Pair<int, int>(src, tgt));
                }
            }
            // Track
            if (targetTemplateId != project.TemplateId)
                project.Options.PreviousTemplates.Insert(0, project.TemplateId);
            // The template is switched after the previous one is recorded. The updated DTO
            // returned next supplies the DefaultValues used at the end.
            project.TemplateId = targetTemplateId;

            // Update target
            var target = Controller.ProjectManager.Update(project);

            // Move issues
            Controller.GeminiContext.Issues.MoveTemplate(move);

            // Update mailboxes
            var mailboxes = new List<EnquiryMailbox>();
            // Only this project's mailboxes that have a non-zero issue type need remapping.
            mailboxes = Controller.MailboxManager.GetAll().FindAll(c => c.ProjectId == project.Id && c.IssueTypeId.GetValueOrDefault() != 0);

            if (mailboxes.Count > 0)
            {
                for (var iLoop = 0; iLoop < mailboxes.Count; iLoop++)
                {
                    // Each mailbox's issue type is mapped by label into the target template, e.g.
                    // "Bug" with id 5 becomes the target's "Bug" id. If no label matches, the type
                    // is left null. The mailbox is saved in either case.
                    var issueType = Controller.MetaManager.TypeGet(mailboxes[iLoop].IssueTypeId.Value);
                    mailboxes[iLoop].IssueTypeId = null;
                    if (issueType != null)
                    {
                        var targetIssueType = Controller.MetaManager.TypeGet(targetTemplateId, issueType.Entity.Label);
                        if (targetIssueType != null)
                        {
                            mailboxes[iLoop].IssueTypeId = targetIssueType.Entity.Id;
                        }
                    }
                    Controller.MailboxManager.Update(mailboxes[iLoop]);
                }
            }

            // Update cards
            bool update;
            // Rewrites the filter of every navigation card whose project list includes the moved
            // project, replacing source ids with target ids in its pipe-delimited lists. Link type
            // pairs are not applied to cards.
            foreach (var card in Controller.NavigationCardsManager.GetAll())
            {
                // Each card has its own try, so a failing card is logged with its id and the
                // remaining cards are still processed.
                try
                {
                    // Tracks whether anything on this card changed; it is reset for every card.
                    update = false;
                    // The transformed filter is used only to read ProjectsIn; the edits go to
                    // card.Filter itself.
                    var filter = Controller.ItemFilterManager.TransformFilter(card.Filter);

                    var projectsIn = filter.ProjectsIn;
                    if (projectsIn.Contains(move.ProjectId))
                    {
                        // Values
                        var list = card.Filter.GetTypes();
                        var moveUpdate = false;
                        foreach (var moveType in move.Type)
                        {
                            // Only the first matching id is replaced for each pair. Pairs are
                            // applied in order to the same list, so a value written by one pair,
                            // e.g. 3→7, can be matched again by a later pair such as 7→9.
                            var index = list.FindIndex(i => i == moveType.Key);
                            if (index != -1)
                            {
                                list[index] = moveType.Value;
                                moveUpdate = true;
                            }
                        }
                        // The delimited string is rewritten only when a replacement happened.
                        if (moveUpdate)
                        {
                            card.Filter.Types = list.ToDelimited("|");
                            update = true;
                        }

                        list = card.Filter.GetStatuses();
                        moveUpdate = false;
                        foreach (var moveType in move.Status)
                        {
                            var index = list.FindIndex(i => i == moveType.Key);
                            if (index != -1)
                            {
                                list[index] = moveType.Value;
                                moveUpdate = true;
                            }
                        }
                        if (moveUpdate)
                        {
                            card.Filter.Statuses = list.ToDelimited("|");
                            update = true;
                        }

                        list = card.Filter.GetPriorities();
                        moveUpdate = false;
                        foreach (var moveType in move.Priority)
                        {
                            var index = list.FindIndex(i => i == moveType.Key);
                            if (index != -1)
                            {
                                list[index] = moveType.Value;
                                moveUpdate = true;
                            }
                        }
                        if (moveUpdate)
                        {
                            card.Filter.Priorities = list.ToDelimited("|");
                            update = true;
                        }

                        list = card.Filter.GetSeverities();
                        moveUpdate = false;
                        foreach (var moveType in move.Severity)
                        {
                            var index = list.FindIndex(i => i == moveType.Key);
                            if (index != -1)
                            {
                                list[index] = moveType.Value;
                                moveUpdate = true;
                            }
                        }
                        if (moveUpdate)
                        {
                            card.Filter.Severities = list.ToDelimited("|");
                            update = true;
                        }

                        list = card.Filter.GetResolutions();
                        moveUpdate = false;
                        foreach (var moveType in move.Resolution)
                        {
                            var index = list.FindIndex(i => i == moveType.Key);
                            if (index != -1)
                            {
                                list[index] = moveType.Value;
                                moveUpdate = true;
                            }
                        }
                        if (moveUpdate)
                        {
                            card.Filter.Resolutions = list.ToDelimited("|");
                            update = true;
                        }

                        list = card.Filter.GetTimeTypes();
                        moveUpdate = false;
                        foreach (var moveType in move.TimeType)
                        {
                            var index = list.FindIndex(i => i == moveType.Key);
                            if (index != -1)
                            {
                                list[index] = moveType.Value;
                                moveUpdate = true;
                            }
                        }
                        if (moveUpdate)
                        {
                            card.Filter.TimeTypes = list.ToDelimited("|");
                            update = true;
                        }

                        // Each cross-template custom field entry's Key is a pipe-delimited id
                        // list. The first entry containing the source id has that id replaced in
                        // place, e.g. pair (9,15) turns "4|9" into "4|15".
                        var cross = card.Filter.CustomFieldsAcrossTemplates;
                        foreach (var moveType in move.CustomField)
                        {
                            var index = cross.FindIndex(i => i.Key.ToIntList('|', true).Contains(moveType.Key));
                            if (index != -1)
                            {
                                var item = card.Filter.CustomFieldsAcrossTemplates[index];
                                var inner = item.Key.ToIntList('|', true);
                                var innerIndex = inner.FindIndex(c => c == moveType.Key);
                                if (innerIndex != -1)                                
                                {
                                    inner[innerIndex] = moveType.Value;
                                    item.Key = inner.ToDelimited("|");
                                    update = true;
                                }
                            }
                        }
                    }
                    // Only changed cards are saved.
                    if (update)
                        Controller.NavigationCardsManager.Update(card, false, false);
                }
                catch (Exception ex)
                {
                    Controller.LogManager.LogError(ex, "Move template - Update workspace - " + card.Id);
                }
            }
            // The card cache is invalidated once after all cards are processed, so later reads see
            // the rewritten filters.
            Controller.Cache.NavigationCards.Invalidate();

            // Update project default values
            foreach (var projectDefaultValue in target.DefaultValues)
            {
                // Each default value of the updated project is remapped into the target template
                // by label. When a label has no match, the first item of the target template's
                // list is used.
                var types = new List<IssueTypeDto>(Controller.MetaManager.TypeGetAll(targetTemplateId));
                var issueType = new IssueTypeDto();
                int target_type_id = types[0].Entity.Id;
                // When the record has its own TypeId, both it and Values.TypeId are set to the
                // mapped type; otherwise only Values.TypeId is remapped.
                if (projectDefaultValue.TypeId.HasValue)
                {
                    var type = Controller.MetaManager.TypeGet(projectDefaultValue.TypeId.Value);
                    if (type != null)
                    {
                        issueType = Controller.MetaManager.TypeGet(targetTemplateId, type.Entity.Label);
                        if (issueType != null)
                            target_type_id = issueType.Entity.Id;
                    }
                    projectDefaultValue.TypeId = target_type_id;
                    projectDefaultValue.Values.TypeId = target_type_id;
                }
                else
                {
                    var type = Controller.MetaManager.TypeGet(projectDefaultValue.Values.TypeId);
                    if (type != null)
                    {
                        issueType = Controller.MetaManager.TypeGet(targetTemplateId, type.Entity.Label);
                        if (issueType != null)
                            target_type_id = issueType.Entity.Id;
                    }
                    projectDefaultValue.Values.TypeId = target_type_id;
                }

                // Statuses are mapped the same way, e.g. "Open" in the old template becomes "Open"
                // in the target, or the target's first status if it has none.
                var statuses = new List<IssueStatusDto>(Controller.MetaManager.StatusGetAll(targetTemplateId));
                int target_status_id = statuses[0].Entity.Id;
                var status = Controller.MetaManager.StatusGet(projectDefaultValue.Values.StatusId);
                if (status != null)
                {
                    var targetStatus = Controller.MetaManager.StatusGet(targetTemplateId, status.Entity.Label);
                    if (targetStatus != null)
                        target_status_id = targetStatus.Entity.Id;
                }
                projectDefaultValue.Values.StatusId = target_status_id;

                // Priorities, severities and resolutions follow the same label match with the same
                // first-item fallback.
                var priorities = new List<IssuePriorityDto>(Controller.MetaManager.PriorityGetAll(targetTemplateId));
                int target_priority_id = priorities[0].Entity.Id;
                var priority = Controller.MetaManager.PriorityGet(projectDefaultValue.Values.PriorityId);
                if (priority != null)
                {
                    var targetPriority = Controller.MetaManager.PriorityGet(targetTemplateId, priority.Entity.Label);
                    if (targetPriority != null)
                        target_priority_id = targetPriority.Entity.Id;
                }
                projectDefaultValue.Values.PriorityId = target_priority_id;

                var severities = new List<IssueSeverityDto>(Controller.MetaManager.SeverityGetAll(targetTemplateId));
                int target_severity_id = severities[0].Entity.Id;
                var severity = Controller.MetaManager.SeverityGet(projectDefaultValue.Values.SeverityId);
                if (severity != null)
                {
                    var targetSeverity = Controller.MetaManager.SeverityGet(targetTemplateId, severity.Entity.Label);
                    if (targetSeverity != null)
                        target_severity_id = targetSeverity.Entity.Id;
                }
                projectDefaultValue.Values.SeverityId = target_severity_id;

                var resolutions = new List<IssueResolution>(Controller.MetaManager.ResolutionGetAll(targetTemplateId));
                int target_resolution_id = resolutions[0].Entity.Id;
                var resolution = Controller.MetaManager.ResolutionGet(projectDefaultValue.Values.ResolutionId);
                if (resolution != null)
                {
                    var targetResolution = Controller.MetaManager.ResolutionGet(targetTemplateId, resolution.Entity.Label);
                    if (targetResolution != null)
                        target_resolution_id = targetResolution.Entity.Id;
                }
                projectDefaultValue.Values.ResolutionId = target_resolution_id;
                // Each default value record is saved on its own once all of its ids are remapped.
                Controller.GeminiContext.ProjectDefaultValues.Update(projectDefaultValue);
            }
        }
    }
}
