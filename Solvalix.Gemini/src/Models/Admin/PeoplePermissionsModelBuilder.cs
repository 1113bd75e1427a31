/*
 * Manages permission sets for the admin screens. It lists the sets with the names of their linked
 * projects, renders the add and edit forms, saves new sets, and rewrites an existing set's group
 * roles and project links. It also edits or reads single properties and deletes sets. The link
 * between a project and a set is held on the project as PermissionId, so finding a set's projects
 * means scanning every project for that id. SaveData reads role assignments from form fields whose
 * names end in "_Global". AddRoles builds the per-role group lists that the edit form is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using System.Text;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models.Admin
{
    /// <summary>
    /// Each override uses the Controller from BaseAdminModelBuilder for request data and for the
    /// permission-set, project and group managers.
    /// </summary>
    public class PeoplePermissionsModelBuilder : BaseAdminModelBuilder
    {
        /// <summary>
        /// Fills AssociatedProjects on every permission set with the comma-separated names of the
        /// projects whose PermissionId equals that set's Id.
        /// </summary>
        public override BaseAdminModel GetModel()
        {
            PeoplePermissionsModel model = new PeoplePermissionsModel();

            model.Permissions = Controller.PermissionSetManager.GetAll();

            foreach (PermissionSetDto permission in model.Permissions)
            {
                // Reset first, so a set with no linked projects ends with an empty string.
                permission.AssociatedProjects = string.Empty;

                // The full project list is fetched again on each pass of the loop, once per
                // permission set.
                List<ProjectDto> projects = Controller.ProjectManager.GetAll();

                //Filter by project for this specific permissions set
                List<ProjectDto> projectsPermissions = projects.FindAll(p => p.Entity.PermissionId == permission.Entity.Id);

                StringBuilder buffer = new StringBuilder();

                // Every name is followed by ", ", so the buffer always ends with a two-character
                // separator that must be trimmed.
                projectsPermissions.ForEach(p => { buffer.AppendFormat("{0}, ", p.Entity.Name);});

                // Example: projects "Alpha" and "Beta" give "Alpha, Beta, " (13 characters), which
                // is cut to "Alpha, Beta". A single project with an empty name leaves just ", " (2
                // characters), so AssociatedProjects stays empty.
                if (buffer.Length > 2)
                {
                    buffer.Length = buffer.Length - 2;

                    permission.AssociatedProjects = buffer.ToString();
                }
            }

            return model;
        }

        public override string Add()
        {
            // The add form is rendered with no model.
            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/PermissionsAdd.cshtml", null);
        }

        /// <summary>
        /// Handles both creation and editing; the posted PermissionSetId decides which.
        /// </summary>
        public override object SaveData()
        {
            string name = Controller.Request["Name"];
            string description = Controller.Request["Description"];

            int id = Controller.Request["PermissionSetId"].ToInt();

            PermissionSet permissionSet = null;

            // Id 0 means a new set. Only Name and Description are used here; any role or project
            // fields in the form are ignored.
            if (id == 0)
            {
                permissionSet = new PermissionSet
                {
                    Name = name,
                    Description = description
                };

                Controller.PermissionSetManager.Create(permissionSet);

                return string.Empty;
            }
            else
            {
                // An existing set is loaded through GeminiContext.Permissions rather than
                // PermissionSetManager.
                permissionSet = Controller.GeminiContext.Permissions.Get(id);

                // Existing roles are cleared first, so the posted form becomes the complete role
                // list. A role with no "_Global" field, or an empty one, ends with no groups.
                permissionSet.RemoveRoles();

                foreach(string key in Controller.Request.Form.Keys)
                {
                    // Only fields named "<Role>_Global" carry role assignments; every other form
                    // field is skipped.
                    if (!key.EndsWith("_Global"))
                        continue;

                    // The text before "_Global" is converted to a Roles value, so "Delete_Global"
                    // gives Roles.Delete.
                    Roles role = key.Replace("_Global", string.Empty).ToEnum<Roles>();

                    // The value is a comma-separated list of group ids; "3,7" adds two
                    // PermissionRole entries for the same role.
                    List<int> ids = Controller.Request.Form[key].ToIntList(',',true);

                    foreach(int i in ids)
                    {
                        PermissionRole permissionRole = new PermissionRole();
                        permissionRole.PermissionSetId = id;
                        permissionRole.Role = (int)role;
                        permissionRole.MemberId = i;
                        // The role is stored as its int value and the member is always recorded as
                        // a group, matching the int comparisons in AddRoles.
                        permissionRole.MemberType = MemberType.Group;

                        permissionSet.AddRole(permissionRole);
                    }
                }

                // Roles are saved before the project links are changed.
                Controller.PermissionSetManager.SaveRoles(permissionSet);

                // A missing AssignedProjects field becomes an empty list, so the loop below then
                // unlinks every project and links none.
                string projectsAssignedString = Controller.Request.Form["AssignedProjects"] ?? string.Empty;

                List<int> assignedProjects = projectsAssignedString.ToIntList(',', true);

                //Get current projects assigned to this permission set and deallocate them

                List<ProjectDto> projectsAssigned = Controller.ProjectManager.GetAll().FindAll(p => p.Entity.PermissionId == id);

                // Every project now pointing at this set is unlinked and saved, and then the
                // posted ids are linked. A project in both lists is updated twice and ends linked.
                foreach(ProjectDto projectDto in projectsAssigned)
                {
                    projectDto.Entity.PermissionId = null;

                    Controller.ProjectManager.Update(projectDto.Entity);
                }

                //Add newly assigned projects

                foreach(int projectId in assignedProjects)
                {
                    // Each posted project is set to this set's id, which replaces whatever set it
                    // was linked to before.
                    ProjectDto projectDto = Controller.ProjectManager.Get(projectId);

                    projectDto.Entity.PermissionId = id;

                    Controller.ProjectManager.Update(projectDto.Entity);
                }
            }
            
            // Both the create and edit paths return an empty string.
            return string.Empty;
        }

        public override string GetProperty(int id, string property)
        {
            // Reads the named property from the set's entity through the base class's GetValue.
            PermissionSetDto permissions = Controller.PermissionSetManager.Get(id);

            return GetValue(permissions.Entity, property);
        }

        public override string SaveProperty(int id, string property, string value)
        {
            // Writes one named property onto the set's entity, then saves it.
            PermissionSetDto permissions = Controller.PermissionSetManager.Get(id);

            SetValue(permissions.Entity, property, value);

            // The value returned is read back from the entity that Update returns, so the caller
            // sees the stored value rather than the posted one.
            return this.GetValue(Controller.PermissionSetManager.Update(permissions.Entity).Entity, property);
        }

        /// <summary>
        /// Projects are unlinked before the set is deleted, so no project keeps a PermissionId that
        /// points at a removed set.
        /// </summary>
        public override string DeleteAction(int id)
        {
            List<ProjectDto> projects = Controller.ProjectManager.GetAll().FindAll(p => p.Entity.PermissionId == id);

            foreach (ProjectDto projectDto in projects)
            {
                projectDto.Entity.PermissionId = null;

                Controller.ProjectManager.Update(projectDto.Entity);
            }

            Controller.PermissionSetManager.Delete(id);

            return string.Empty;
        }

        public override string Editor()
        {
            // The set to edit comes from the request's Id field.
            int id = Controller.Request["Id"].ToInt();

            // Projects for the selector come from Controller.Cache, while GetModel and SaveData
            // use ProjectManager.
            var projects = Controller.Cache.Projects.GetAll();

            PeoplePermissionsEditorModel model = new PeoplePermissionsEditorModel();

            model.PermissionSet = Controller.PermissionSetManager.Get(id);

            // Options use project Id as the value and Name as the text. The projects already
            // linked to this set are preselected by matching PermissionId.
            model.Projects = new MultiSelectList(projects, "Id", "Name", (from m in projects
                                                                             where m.PermissionId == model.PermissionSet.Entity.Id
                                                                             select m.Id));

            // All project groups are offered here with none preselected.
            model.ProjectGroups = new MultiSelectList(Controller.ProjectGroupManager.GetAll(), "Id", "Name");

            AddRoles(model);

            return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/PermissionsEdit.cshtml", model);
        }

        /// <summary>
        /// Adds one entry per role to model.Roles, in the order they are added below. Each entry
        /// holds every project group, with the ids of the groups that hold that role in this set
        /// preselected.
        /// </summary>
        private void AddRoles(PeoplePermissionsEditorModel model)
        {
            model.Roles = new List<PeoplePermissionsRoleEditorModel>();

            // This first instance is replaced by the next assignment before it is used.
            PeoplePermissionsRoleEditorModel role = new PeoplePermissionsRoleEditorModel();

            // Groups are fetched once and the same list feeds every role's selector.
            var groups = Controller.ProjectGroupManager.GetAll();

            // Each block filters the set's roles by the int value of one Roles member and
            // preselects those roles' MemberId values as group ids.
            role = new PeoplePermissionsRoleEditorModel{ Role = Roles.ProjectVisible, Label = "Can View Project" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name", 
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.ProjectVisible select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.Resource, Label = "Can Be Assigned Work (Resource)" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.Resource select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.Delete, Label = "Can Delete Item" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.Delete select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.MoveCopy, Label = "Can Move/Copy Item" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.MoveCopy select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.Bulk, Label = "Can Perform Bulk Operations" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.Bulk select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.DeleteComment, Label = "Can Delete Comment" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.DeleteComment select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.Sequence, Label = "Can Sequence Items" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.Sequence select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.Component, Label = "Can Manage Components" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.Component select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.Version, Label = "Can Manage Versions" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.Version select m.MemberId);

            model.Roles.Add(role);

            // The next blocks cover narrower rights: project defaults and viewing user
            // interactions.
            role = new PeoplePermissionsRoleEditorModel { Role = Roles.AssociatedProjectDefaultsConfigurator, Label = "Can Set Project Default Values" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.AssociatedProjectDefaultsConfigurator select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.InteractionViewer, Label = "Can View User Interactions" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                                                             from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.InteractionViewer select m.MemberId);

            model.Roles.Add(role);

            // The "own" roles that follow limit access to a user's own comments, items or
            // organization.
            role = new PeoplePermissionsRoleEditorModel { Role = Roles.DeleteOwnComment, Label = "Can Only Delete Own Comment" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.DeleteOwnComment select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.ViewOwn, Label = "Can Only View Own Items" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.ViewOwn select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.ViewOwnOrganization, Label = "Can Only View Own Organization Items" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.ViewOwnOrganization select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.UpdateOwn, Label = "Can Only Amend Own Items" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.UpdateOwn select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.DeleteOwn, Label = "Can Only Delete Own Items" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.DeleteOwn select m.MemberId);

            model.Roles.Add(role);

            // The two read-only roles differ only in whether commenting is allowed.
            role = new PeoplePermissionsRoleEditorModel { Role = Roles.ReadOnly, Label = "Read Only Access (No Comments)" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.ReadOnly select m.MemberId);

            model.Roles.Add(role);

            role = new PeoplePermissionsRoleEditorModel { Role = Roles.ReadOnlyCanComment, Label = "Read Only Access (Comments Allowed)" };
            role.SelectedGlobalGroups = new MultiSelectList(groups, "Id", "Name",
                from m in model.PermissionSet.Entity.GetRoles() where m.Role == (int)Roles.ReadOnlyCanComment select m.MemberId);

            // This is the last role added, so it appears last in model.Roles.
            model.Roles.Add(role);
        }
    }
}
