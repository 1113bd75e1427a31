/*
 * Drives the admin screens for project groups: listing, deleting with a confirmation message,
 * creating and editing groups, editing per-project membership, a membership picker, and a
 * permission report shown as HTML or exported to an xlsx workbook. Request values on the
 * controller decide which branch runs: SaveData hands off to SaveProjectMemebrs when mode is
 * "projectmembers", and Editor dispatches to the members, picker or report views by mode.
 * Membership and Active Directory mapping edits are worked out as set differences between the
 * posted ids and the current ones, then applied as create and delete calls on the manager.
 * GetGroupReportModel builds the per-project permission data that both the report view and
 * Download use.
 */
using Solvalix.Foundation.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.Security;
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Commons;
using System.Linq;
using Solvalix.Foundation.Contracts;
using System.Linq.Expressions;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Gemini.Extensibility.Apps;
using System;
using GemBox.Spreadsheet;
using System.IO;
using System.Drawing;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Data.Issues;

namespace Solvalix.Gemini.Models.Admin
{
	public class PeopleProjectGroupsModelBuilder : BaseAdminModelBuilder
	{
		/// <summary>
		/// Fixed ids of the system groups and special users, checked against request values.
		/// Everyone and RegisteredUsers get generated members in the report, and Builtin gets its
		/// anonymous membership re-created after a membership save.
		/// </summary>
		private const int EveryoneGroupId = 1;
		private const int BuiltinGroupId = 2;
		private const int RegisteredUsersGroupId = 3;
		/// <summary>
		/// Excluded from the generated members of the registered users group in the report.
		/// </summary>
		private const int SystemUserId = -1;
		/// <summary>
		/// Removed from membership copies before counting or display, and left out of the picker's
		/// user list.
		/// </summary>
		private const int AnonymousUserId = -2;

		public override BaseAdminModel GetModel()
		{
			PeopleProjectGroupsModel model = new PeopleProjectGroupsModel();
			
			// The model carries every group from the context, with no filtering.
			model.Groups = Controller.GeminiContext.ProjectGroups.GetAll();

			return model;
		}
		
		public override string DeleteAction(int id)
		{
			// The string returned after the manager call is the action's only result.
			Controller.ProjectGroupManager.Delete(id);

			return "OK";
		}

		/// <summary>
		/// Builds the HTML confirmation text: an optional issue warning, an optional member count,
		/// then the delete question.
		/// </summary>
		public override string DeleteMessage(int id)
		{
			string message = string.Empty;

			IssueRepository issueRepository = new IssueRepository();

			//Better to have an optimised count query but this is only on delete so meh!
			List<Issue> issues = issueRepository.FindWhere(i => i.Visibility == id, issue => issue.Id, SortDirection.Descending);
			// Counts issues whose Visibility equals the group id, which are the issues limited to
			// this group.
			int issueCount = issues.Count;


			if (issueCount > 0)
			{
				// With 1 issue this reads "1 issue is restricted ... restrict it"; with 3 it reads
				// "3 issues are restricted ... restrict them".
				message = string.Format("<p>{0} issue{1} restricted to this group, deleting the group will restrict {2} to Gemini administrators until updated </p>", issueCount, issueCount > 1 ? "s are": " is", issueCount > 1 ? "them" : "it");
			}

			ProjectGroup group = Controller.ProjectGroupManager.Get(id);

			int count = group.Members.Count;

			string memberCount = string.Empty;

			// The name is HTML-encoded because it is placed inside the returned markup.
			string groupName = System.Web.HttpUtility.HtmlEncode(group.Name);

			if (count > 0)
			{
				// The placeholders are out of order: {2} is the plural suffix, so 1 member gives
				// "1 member will be removed" and 4 gives "4 members".
				memberCount = string.Format("<p>{0} member{2} will be removed from group: {1}</p>", count, groupName, count > 1 ? "s" : "");
			}

			// The question is always appended, so the message is never empty even with no issues
			// and no members.
			memberCount += string.Format("<p>Delete group: {0}?</p>", groupName);

			return message + memberCount;
		}

		public override string Add()
		{
			// An id of 0, or a missing id, means a new group; any other value loads the existing
			// group for editing.
			int groupId = Controller.Request["id"].ToInt();
			PeopleProjectGroupEditModel model = new PeopleProjectGroupEditModel();
			model.Group = groupId == 0 ? new ProjectGroup() : Controller.GeminiContext.ProjectGroups.Get(groupId);
			// Lists every group as a possible interaction group, with the group's current
			// InteractionGroups ids preselected.
			model.Interactions = new MultiSelectList(Controller.GeminiContext.ProjectGroups.GetAll(), "Id", "Name", model.Group.InteractionGroups);
			
			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/ProjectGroup.cshtml", model); 
		}

		/// <summary>
		/// Applies the picker's posted selection to one group for one project, then returns the
		/// summary text for that project row.
		/// </summary>
		public object SaveProjectMemebrs()
		{
			int group = Controller.Request["PGPICKER-GROUP"].ToInt();
			// A project value of 0 means all projects, which is stored as a null ProjectId on the
			// memberships.
			int? project = Controller.Request["PGPICKER-PROJECT"].ToInt();

			if (project == 0) project = null;

			ProjectGroup groupItem = Controller.ProjectGroupManager.Get(group);

			// PGPICKER holds the comma-separated ids of the users chosen in the picker.
			List<int> selected = Controller.Request["PGPICKER"].SplitEntries(',');
			// Set differences against the current members for this project: with {4,5} selected
			// and {5,6} present, user 4 is added and user 6 is removed.
			IEnumerable<int> added = selected.Except(groupItem.MembersForProject(project).Select(gg => gg.UserId));
			IEnumerable<int> removed = groupItem.MembersForProject(project).Select(gg => gg.UserId).Except(selected);
				
			foreach(int userId in added)
			{
				var membership = new ProjectGroupMembership()
                {
                    ProjectGroupId = groupItem.Id,
                    UserId = userId,
                    ProjectId = project
				};
				Controller.ProjectGroupManager.CreateMembership(membership);			
			}

			foreach(int userId in removed)
			{
				Controller.ProjectGroupManager.DeleteMembership(groupItem.Id, userId, project);			
			}

			//This is not going to be done in UI
			//Easier to manipulate via script

			if (group == BuiltinGroupId)
			{
				Controller.ProjectGroupManager.CreateMembership(new ProjectGroupMembership()
				{
					ProjectGroupId = BuiltinGroupId,
					UserId = AnonymousUserId,
					ProjectId = null
				});
			}

			// don't carry anonymous around given create/update
			groupItem = new ProjectGroup(Controller.GeminiContext.ProjectGroups.Get(group));

			// all project members
			List<ProjectGroupMembership> memberships = new List<ProjectGroupMembership>(groupItem.Members);
			memberships.RemoveAll(m => m.UserId == AnonymousUserId);
			groupItem.Members = memberships;
			
			// Gets the project for the posted id; a null id is passed when the change applied to
			// all projects.
			ProjectDto currentProjectItem = Controller.ProjectManager.Get(project);
			// Global members feed GetSummary, which prefixes project counts with "+" when any
			// global members exist.
			int allCount = groupItem.MembersForProject(null).Count();
			int projectCount = groupItem.Members.FindAll(m => m.ProjectId == currentProjectItem.Entity.Id).Count();

			// Returns the summary text so the caller can refresh the row for this project.
			return GetSummary(currentProjectItem, allCount, projectCount);
		}
		
		public override object SaveData()
		{
			// This new instance is only used on the create path; the update path replaces it with
			// the loaded group.
			ProjectGroup group = new ProjectGroup();
			
			// Membership saves post to the same endpoint and are told apart by this mode value.
			if (Controller.Request["mode"] == "projectmembers")
				return SaveProjectMemebrs();			
			
			int index = Controller.Request["id"].ToInt();

			// An id of 0 creates a group; any other id updates that group.
			if (index == 0)
			{
			
				var groups = Controller.GeminiContext.ProjectGroups.GetAll();

				// Missing form values become empty strings rather than null.
				group.Name = Controller.Request["GroupName"] ?? string.Empty;
				group.Description = Controller.Request["GroupDescription"] ?? string.Empty;

				// Names are compared case-insensitively, so creating "testers" when "Testers"
				// exists fails with Success false and nothing is created.
				if (groups.Count > 0 && groups.Any(s => s.Name.Equals(group.Name, StringComparison.InvariantCultureIgnoreCase)))
				{
					return new JsonResponse() { Message = "Group name already exists", Success = false };
				}
				
				Controller.ProjectGroupManager.Create(group);				
			}
			else
			{
				// Loads the existing group and overwrites its name and description with the posted
				// values.
				group = Controller.GeminiContext.ProjectGroups.Get(index);
				group.Name = Controller.Request["GroupName"] ?? string.Empty;
				group.Description = Controller.Request["GroupDescription"] ?? string.Empty;


				//update the AD groups
				if (GeminiApp.Config.SyncWithActiveDirectory)
				{
					// Uses the same add/remove difference as the membership save, applied to
					// ADGroupId values posted in ADGroups.
					List<int> selected = Controller.Request["ADGroups"].SplitEntries(',');
					IEnumerable<int> added = selected.Except(group.ADGroups.Select(gg => gg.ADGroupId));
					IEnumerable<int> removed = group.ADGroups.Select(gg => gg.ADGroupId).Except(selected);

					foreach(int adgroup in added)
					{
						Controller.ProjectGroupManager.CreateActiveDirectoryMapping(new ActiveDirectoryGroupMapping()
						{
							ProjectGroupId = index,
							ADGroupId = adgroup
						});			
					}

					foreach(int adgroup in removed)
					{
						Controller.ProjectGroupManager.DeleteActiveDirectoryMapping(index, adgroup);			
					}
				}

				// Interaction groups are fully replaced by the posted comma-separated id list.
				group.InteractionGroups = Controller.Request["Interaction"].ToIntList(',');

				Controller.ProjectGroupManager.Update(group);
			}
			
			// An empty string means success for both create and update; only a failed create
			// returns a JsonResponse.
			return string.Empty;
		}

		public override string GetProperty(int id, string property)
		{
			var group = Controller.GeminiContext.ProjectGroups.Get(id);

			// Reads the named property through the base builder's GetValue.
			return GetValue(group, property);
		}
		
		/// <summary>
		/// Saves one named property inline and returns the value as stored, for the caller to show.
		/// </summary>
		public override string SaveProperty(int id, string property, string value)		
		{
			var group = Controller.GeminiContext.ProjectGroups.Get(id);

			if (property == "Name")
			{
				var groups = Controller.GeminiContext.ProjectGroups.GetAll();

				// The check includes the group itself, so renaming "qa" to "QA" on the same group
				// is refused and "qa" comes back.
				if (groups.Count > 0 && groups.Any(s => s.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase)))
				{
					// A refused rename returns the current name and skips the update.
					return group.Name;
				}
			}

			SetValue(group, property, value);

			// Reads the property back from the group returned by Update, so the response shows
			// what was saved.
			return GetValue(Controller.ProjectGroupManager.Update(group), property);
		}
		
		public override string Editor()		
		{
			// With no mode, the main group editor is shown.
			string mode = Controller.Request["mode"] ?? "edit";

			if (mode == "members")
			{
				return EditorMembers();
			}
			if (mode == "picker")
			{
				return EditorPicker();
			}
			if (mode == "report")
			{
				return EditorReport();
			}

			//Main Edit mode
			PeopleProjectGroupEditModel model = new PeopleProjectGroupEditModel();

			// The main editor needs an existing group id; creation goes through Add.
			model.Group = Controller.GeminiContext.ProjectGroups.Get(Controller.Request["id"].ToInt());

			model.Interactions = new MultiSelectList(Controller.GeminiContext.ProjectGroups.GetAll(), "Id", "Name", model.Group.InteractionGroups);

			// AD groups
			ActiveDirectoryGroupManager adManager = new ActiveDirectoryGroupManager(Controller.IssueManager);
			// Every Active Directory group is loaded so the mapped ones can be kept in the list
			// whatever their position.
			List<ActiveDirectoryGroup> groups = adManager.GetAll();

			IEnumerable<int> existing = model.Group.ADGroups.Select(g => g.ADGroupId);

			List<ActiveDirectoryGroup> items = new List<ActiveDirectoryGroup>();
			List<ActiveDirectoryGroup> populate = new List<ActiveDirectoryGroup>();

			// Mapped groups are always listed, plus up to 100 unmapped ones: with 250 groups and 3
			// mapped, the list holds 103 entries.
			foreach(ActiveDirectoryGroup item in groups)
			{
				if (existing.Contains(item.Id))
				{
					items.Add(item);
				}
				else if (populate.Count < 100)
				{
					populate.Add(item);
				}
			}

			if (populate.Count > 0)
				items.AddRange(populate);
			
			model.ADGroupList = new MultiSelectList(items, "Id", "Name", existing);

			// More than 100 groups in total switches the select to autocomplete styling, since the
			// list no longer holds every option.
			model.Classes = groups.Count > 100 ? @"no-chosen auto-complete-chosen" : string.Empty;

			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/ProjectGroup.cshtml", model);			
		}

		public override byte[] Download(int id, out string fileName, out string contentType)
		{
			// A second builder sharing this controller provides the report model used by the HTML
			// report.
			var adminBuilder = new PeopleProjectGroupsModelBuilder();
			adminBuilder.Controller = Controller;
			
			ExcelFile excel = ExcelHelper.GetExcel();

			// One worksheet holds the whole report: row 0 is the title, row 1 the headings, and
			// data starts at row 2.
			ExcelWorksheet worksheet = excel.Worksheets.Add("SecurityAudtit");

			PeopleProjectGroupReportModel model = adminBuilder.GetGroupReportModel(id);
			
			// Headings
			worksheet.Cells[0, 0].Value = string.Format("'{0}' group", model.Group.Name);

			worksheet.Cells[1, 1].Value = Controller.GetResource(ResourceKeys.User);
			worksheet.Cells[1, 2].Value = Controller.GetResource(ResourceKeys.Create);
			worksheet.Cells[1, 3].Value = Controller.GetResource(ResourceKeys.Edit);
			worksheet.Cells[1, 4].Value = Controller.GetResource(ResourceKeys.View);
			// Column 0 has no heading; it holds project names on the first row of each project
			// block.
			worksheet.Cells[1, 5].Value = "Restrictions";
			
			CellStyle headerCellStyle = new CellStyle();
			headerCellStyle.Font.Weight = ExcelFont.BoldWeight;
			headerCellStyle.Font.Color = Color.White;
			headerCellStyle.FillPattern.SetPattern(FillPatternStyle.Solid, Color.DarkBlue, Color.DarkBlue);
			// The heading style covers row 1 from column 0 to column 5, including the blank
			// project column.
			worksheet.Cells.GetSubrangeAbsolute(1, 0, 1, 5).Style = headerCellStyle;

			// GemBox widths are in 1/256ths of a character, so 256 * 30 makes each column about 30
			// characters wide.
			worksheet.Columns[0].Width = 256 * 30;
			worksheet.Columns[1].Width = 256 * 30;
			worksheet.Columns[2].Width = 256 * 30;
			worksheet.Columns[3].Width = 256 * 30;
			worksheet.Columns[4].Width = 256 * 30;
			worksheet.Columns[5].Width = 256 * 30;

			int row = 2;

			CellStyle headerProject = new CellStyle();
			headerProject.Font.Weight = ExcelFont.BoldWeight;
			
			CellStyle headerPermissionsWarning = new CellStyle();
			headerPermissionsWarning.Font.Color = Color.Red;
			
			// Each project's name sits in column 0 of its first user row; every project key has at
			// least one entry, so rows always advance.
			foreach (KeyValuePair<string, List<PeopleProjectGroupReportUserEntity>> project in model.ProjectUsers)
			{				
				// Project title cell
				worksheet.Cells[row, 0].Value = project.Key;
				worksheet.Cells[row, 0].Style = headerProject;
				worksheet.Cells[row, 0].Style.Borders.SetBorders(MultipleBorders.Outside, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
				
				bool sectionHeader = true;
				foreach(PeopleProjectGroupReportUserEntity entity in project.Value)
				{
					worksheet.Cells[row, 1].Value = entity.User.Entity.Fullname;
                    // After joining the labels, trailing spaces and then a trailing comma are
                    // trimmed, so a result ending in ", " ends cleanly.
                    worksheet.Cells[row, 2].Value = entity.CreateTypePermissions.ToDelimited(", ").TrimEnd(new [] {' '}).TrimEnd(',');
                    worksheet.Cells[row, 3].Value = entity.EditTypePermissions.ToDelimited(", ").TrimEnd(new[] { ' ' }).TrimEnd(',');
                    worksheet.Cells[row, 4].Value = entity.ViewTypePermissions.ToDelimited(", ").TrimEnd(new[] { ' ' }).TrimEnd(',');
                    worksheet.Cells[row, 5].Value = entity.AdditionalPermissions.ToDelimited(", ").TrimEnd(new[] { ' ' }).TrimEnd(',');
					// Restrictions are shown in red so they stand out from the granted
					// permissions.
					worksheet.Cells[row, 5].Style = headerPermissionsWarning;
	
					
					// Borders mark only the first user row of each project, setting the block off
					// from the one above.
					if (sectionHeader)
					{
						worksheet.Cells[row, 1].Style.Borders.SetBorders(MultipleBorders.Outside, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
						worksheet.Cells[row, 2].Style.Borders.SetBorders(MultipleBorders.Outside, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
						worksheet.Cells[row, 3].Style.Borders.SetBorders(MultipleBorders.Outside, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
						worksheet.Cells[row, 4].Style.Borders.SetBorders(MultipleBorders.Outside, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
						worksheet.Cells[row, 5].Style.Borders.SetBorders(MultipleBorders.Outside, System.Drawing.Color.FromArgb(0, 0, 0), LineStyle.Thin);
						sectionHeader = false;
					}					
					row ++;	
				}
			}

			string extension;
			// The helper returns both the content type and the extension, and the extension forms
			// the download file name.
			byte[] data = ExcelHelper.ExportExcelFile(excel, "xlsx", out contentType, out extension);
			fileName = "GroupSecurityAudit." + extension;

			return data;
		}

		private string EditorMembers()
		{
			PeopleProjectGroupMembersModel model = new PeopleProjectGroupMembersModel();
			
			// Works on a copy of the group, so removing the anonymous membership below does not
			// touch the loaded instance.
			model.Group = new ProjectGroup(Controller.GeminiContext.ProjectGroups.Get(Controller.Request["id"].ToInt()));

			// don't carry anonymous around given create/update
			List<ProjectGroupMembership> memberships = new List<ProjectGroupMembership>(model.Group.Members);
			memberships.RemoveAll(m => m.UserId == AnonymousUserId);
			model.Group.Members = memberships;
			
			model.Projects = new List<PeopleProjectGroupMembersModel.ProjectGroupMembershipModel>();
			
			// Adds an "All Projects" entry in front of the active projects; its Id of 0 is mapped
			// to a null project below.
			List<ProjectDto> items = Solvalix.Gemini.Infrastructure.Helpers.ProjectHelper.AddEmptyProject(Controller.ProjectManager.GetActive(), "All Projects");

			// Global members are counted once and passed to every row so project rows can show the
			// "+" form.
			int allCount = model.Group.MembersForProject(null).Count();

			foreach (ProjectDto entity in items)
			{
		        PeopleProjectGroupMembersModel.ProjectGroupMembershipModel modelProject = new PeopleProjectGroupMembersModel.ProjectGroupMembershipModel();

				modelProject.Id = entity.Entity.Id;
				modelProject.Name = entity.Entity.Name;

				// Turns the Id 0 entry into a null project id, so the "All Projects" row counts
				// global memberships.
				int? projectId = modelProject.Id == 0 ? (int?)null : modelProject.Id;

                int projectCount = model.Group.Members.FindAll(m => m.ProjectId == projectId).Count();

				modelProject.Summary = this.GetSummary(entity, allCount, projectCount);
				
				model.Projects.Add(modelProject);				
			}
			
			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/ProjectGroupMembers.cshtml", model);
		}

		/// <summary>
		/// With project Id 0 and 4 global members this gives "4 users across all projects below".
		/// For a project, 1 member and no global members gives "1 user", 3 members with global
		/// members gives "+3 users", and none gives "...".
		/// </summary>
		public string GetSummary(ProjectDto project, int allProjects, int myProjects)
		{			
			if (project.Entity.Id == 0)
			{
				return string.Format("{0} users across all projects below", allProjects);
			}
			else 
			{
				string usersDescr= myProjects > 1  ? "users" : "user";
				
				if (myProjects > 0)
				{	
					if (allProjects == 0)
				    	return string.Format("{0} {1}", myProjects, usersDescr);
					else
						return string.Format("+{0} {1}", myProjects, usersDescr);						 	
				}
				else
				{
					return string.Format("...");
				}				
			}
		}
		
		private string EditorPicker()
		{			
			// A project of 0 shows global membership; any other value shows that project's
			// membership.
			int projectId = Controller.Request["project"].ToInt();
			int groupId = Controller.Request["group"].ToInt();

			ProjectGroupMembershipPickerModel model = new ProjectGroupMembershipPickerModel();
			model.ProjectId = projectId;
			model.GroupId = groupId;
			
			List<User> users = new List<User>(Controller.Cache.Users.GetAll());

			// remember/don't allow admin to add anonymous to a group as such membership intent should always be explicit
			users.RemoveAll(u => u.Id == AnonymousUserId);
			// Sorting ignores case, so "alice" and "Alice" sort together.
			users.Sort((User x, User y) => { return x.Fullname.ToLowerInvariant().CompareTo(y.Fullname.ToLowerInvariant()); });

			ProjectGroup group = Controller.ProjectGroupManager.Get(groupId);

			List<User> selected;

			// all projects - just show what we have
			if (projectId == 0)
			{
				// All projects: the preselected users are the group's global members.
				selected = users.FindAll(u => group.MembersForProject(null).ToList().Find(m => m.UserId == u.Id) != null);
			}
			// single project - hide users that are already members for all projects
			else
			{
				// Global members are captured before the candidate list is reduced, so they can be
				// taken out of it.
				List<ProjectGroupMembership> allMembers = new List<ProjectGroupMembership>(group.MembersForProject(null));
					
				selected = users.FindAll(u => group.MembersForProject(projectId).ToList().Find(m => m.UserId == u.Id) != null);

				// Global members are hidden from a single project's list, since they already
				// belong to every project.
				users.RemoveAll(u => allMembers.Find(m => m.UserId == u.Id) != null);
			}


			List<int> selectedIds = selected.Select(u => u.Id).ToList();

			List<User> items = new List<User>();
			List<User> populate = new List<User>();

			// Selected users are always listed; up to 100 unselected active users are added after
			// them, and unselected inactive users are left out.
			foreach(User item in users)
			{
				if (selectedIds.Contains(item.Id))
				{
					items.Add(item);
				}
				else if (populate.Count < 100 && item.Active)
				{
					populate.Add(item);
				}
			}

			if (populate.Count > 0)
				items.AddRange(populate);
			
			model.Users = new List<SelectListItem>();

			foreach(User user in items)
			{
				SelectListItem item = new SelectListItem();

				// Selected inactive users still appear, marked " (Disabled)", so their membership
				// stays visible and can be removed.
				item.Text = user.Fullname + (user.Active ? string.Empty : " (Disabled)");
				item.Value = user.Id.ToString();
				item.Selected = selectedIds.Contains(user.Id);
				model.Users.Add(item);
			}
						
			// The threshold uses the candidate count after removals, not the shortened list, so
			// autocomplete styling appears once more than 100 candidates exist.
			model.Classes = users.Count > 100 ? @"no-chosen auto-complete-chosen" : string.Empty;

			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/ProjectGroupMembersPicker.cshtml", model);			
		}

		private string EditorReport()
		{			
			PeopleProjectGroupReportModel model = GetGroupReportModel(Controller.Request["id"].ToInt());
			return BaseController.RenderPartialViewToString(Controller, "~/Views/Admin/Menu/People/Editors/ProjectGroupReport.cshtml", model);			
		}

		/// <summary>
		/// Builds the per-project entries showing what each active member can create, edit and
		/// view, and any restrictions that apply.
		/// </summary>
		public PeopleProjectGroupReportModel GetGroupReportModel(int id)
		{
            // Works on a copy, so the generated member lists below do not touch the group returned
            // by the manager.
            var group = new ProjectGroup(Controller.ProjectGroupManager.Get(id));

            var allUsers = Controller.UserManager.GetAll();
            var allProjects = Controller.ProjectManager.GetAll();
            var allIssueTypes = Controller.MetaManager.TypeGetAll();

            var groupedIssueTypes = new Dictionary<int, List<IssueTypeDto>>();

            // Groups issue types by TemplateId, since a project only offers the types of its own
            // template.
            foreach (var issueType in allIssueTypes)
            {
                if (groupedIssueTypes.Keys.Contains(issueType.Entity.TemplateId))
                {
                    groupedIssueTypes[issueType.Entity.TemplateId].Add(issueType);
                }
                else
                {
                    var list = new List<IssueTypeDto> { issueType };
                    groupedIssueTypes.Add(issueType.Entity.TemplateId, list);
                }
            }
            
            //Sort out System Groups
            if (id == EveryoneGroupId)
			{
				group = new ProjectGroup(group);
				group.Members = allUsers.Select(u => new ProjectGroupMembership() { ProjectGroupId = id, UserId = u.Entity.Id }).ToList();
			}
			else if (id == RegisteredUsersGroupId)
			{
				group = new ProjectGroup(group);
				// Registered users are generated the same way, minus the system user.
				var everyUser = allUsers.Where(u => u.Entity.Id != SystemUserId);
				group.Members = everyUser.Select(u => new ProjectGroupMembership() { ProjectGroupId = id, UserId = u.Entity.Id }).ToList();
			}

            var modelGroup = new PeopleProjectGroupReportModel();
            modelGroup.Group = group;

			//Sort out user context per EDIT, ASSIGN user
			foreach (var member in group.Members)
			{
                // Members whose user is missing or inactive produce no report entries.
                var user = allUsers.Find(u => u.Entity.Id == member.UserId && u.Entity.Active);

                if (user != null)
                {
                    // Permissions are worked out on a copy made for this user and used for every
                    // project check below.
                    var permissions = Controller.PermissionsManager.Copy(user);

                    List<ProjectDto> relevantProjects = new List<ProjectDto>();

                    // A project-scoped membership reports only that project, if it still exists; a
                    // global membership reports every project.
                    if (member.ProjectId.HasValue && allProjects.Count > 0)
                    {
                        var project = allProjects.Find(s => s.Entity.Id == member.ProjectId);
                        if (project != null)
                            relevantProjects.Add(project);
                    }
                    else if (allProjects.Count > 0)
                    {
                        relevantProjects.AddRange(allProjects);
                    }

                    foreach (var project in relevantProjects)
                    {
                        var reportEntity = new PeopleProjectGroupReportUserEntity();
                        reportEntity.User = user;

                        List<string> additionalPermissions = new List<string>();

                        if (permissions.IsInRole(project.Entity, Roles.CanAmendOwnedOnly))
                        {
                            additionalPermissions.Add("Can only amend own items");
                        }
                        if (permissions.IsInRole(project.Entity, Roles.ViewOwnOnly))
                        {
                            additionalPermissions.Add("Can only view own items");
                        }
                        if (permissions.IsInRole(project.Entity, Roles.CanDeleteOwnedOnly))
                        {
                            additionalPermissions.Add("Can only delete own items");
                        }
                        // Added only when the user has CanAmendOwnCommentsOnly but not CanAmend.
                        if (permissions.IsInRole(project.Entity, Roles.CanAmendOwnCommentsOnly) && !permissions.IsInRole(project.Entity, Roles.CanAmend))
                        {
                            additionalPermissions.Add("Can only delete own comments");
                        }
                        if (permissions.IsInRole(project.Entity, Roles.ViewOwnedOrganizationOnly))
                        {
                            additionalPermissions.Add("Can only view own organization items");
                        }
                        if (permissions.IsInRole(project.Entity, Roles.ReadOnly))
                        {
                            additionalPermissions.Add("Read only");
                        }

                        reportEntity.AdditionalPermissions.AddRange(additionalPermissions);

                        // A project whose template has no issue types gets no type permissions,
                        // only its restrictions.
                        var relevantIssueTypes = groupedIssueTypes.ContainsKey(project.Entity.TemplateId) ? groupedIssueTypes[project.Entity.TemplateId] : new List<IssueTypeDto>();

                        foreach (var issueType in relevantIssueTypes)
                        {
                            //(Project must also have permission to create item otherwise the user wont have permission either)
                            if (permissions.CanDoItemTypeAction(ItemAction.Create, issueType, project.Entity.Id) && permissions.CanCreateItem(project.Entity))
                            {
                                reportEntity.CreateTypePermissions.Add(issueType.Entity.Label);
                            }

                            //(Project must also have permission to edit item otherwise the user wont have permission either)
                            if (permissions.CanDoItemTypeAction(ItemAction.Edit, issueType, project.Entity.Id) && permissions.CanEditItem(project.Entity))
                            {
                                reportEntity.EditTypePermissions.Add(issueType.Entity.Label);

                            }
                            // Viewing likewise needs both type-level view and permission to view
                            // the project.
                            if (permissions.CanDoItemTypeAction(ItemAction.View, issueType, project.Entity.Id) && permissions.CanViewProject(project.Entity))
                            {
                                reportEntity.ViewTypePermissions.Add(issueType.Entity.Label);
                            }
                        }

                        //Add each entity to its project group list
                        if (modelGroup.ProjectUsers.Keys.Contains(project.Entity.Name))
                        {
                            modelGroup.ProjectUsers[project.Entity.Name].Add(reportEntity);
                        }
                        else
                        {
                            modelGroup.ProjectUsers.Add(project.Entity.Name, new List<PeopleProjectGroupReportUserEntity> { reportEntity });
                        }
                    }
                }
			}

			return modelGroup;
		}
	}
}
