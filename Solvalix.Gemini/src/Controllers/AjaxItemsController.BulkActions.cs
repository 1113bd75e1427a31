using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Foundation.Web.Mvc;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Extensibility.Events;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace Solvalix.Gemini.Controllers
{
	public partial class AjaxItemsController : BaseAjaxController
	{
		public ActionResult SaveItemDump(string items)
		{
			if (GeminiApp.GeminiLicense.InvalidInstance)
			{
				return JsonNoPermissions();
			}
			var itemsObj = items.FromJson<List<Item>>();

			if (itemsObj == null || itemsObj.Count == 0)
			{
				return JsonError("No Items");
			}
			var created = false;
			foreach (var item in itemsObj)
			{
				var i = CreateIssue(item);
				if (!created && i != null)
				{
					var date = IssueManager.Get(i.Id, false);
					UserManager.AddIssueAction(date);
					created = true;
				}
			}
			if (!created)
			{
				return JsonError("No Items");
			}
			return JsonSuccess();
		}

		private Issue CreateIssue(Item item, int? parentId = null)
		{
			var issue = new Issue { Title = item.text, ParentIssueId = parentId, ProjectId = CurrentProject.Entity.Id };
			if (string.IsNullOrWhiteSpace(issue.Title))
			{
				if (item.children.Any())
				{
					issue.Title = GetResource(ResourceKeys.Untitled);
				}
				else
				{
					return null;
				}
			}
			var dto = IssueManager.Create(issue, true);

			LogProjectAudit(AreaVisibility.BugTracking, UserAction.Create, dto.Entity.Id.ToString());

			foreach (var child in item.children)
			{
				CreateIssue(child, dto.Entity.Id);
			}
			return dto.Entity;
		}

		/// <summary>
		/// This gets called to remove the selected items from list view of Items (Main Page)
		/// So, this removes the selected items once and for all from the system
		/// </summary>
		/// <returns></returns>
		[HttpPost]
		public ActionResult BulkDelete()
		{
			var list = Request.Form["items[]"];

			if (!list.HasValue())
			{
				return JsonNoPermissions();
			}

			var items = list.SplitEntries(',');

			foreach (var itemId in items)
			{
				if (itemId == 0) continue;

				var issue = IssueManager.Get(itemId);

				if (issue != null && PermissionsManager.CanDeleteItem(issue) && PermissionsManager.CanPerformBulkOperations(issue.Project))
				{
					IssueManager.Delete(itemId);

					LogProjectAudit(AreaVisibility.BugTracking, UserAction.Delete, itemId.ToString());
				}
			}

			return JsonSuccess();
		}

		public ActionResult RefreshRow(ProjectTemplatePageType viewType)
		{
			var issuesModel = new ItemsGridModel();

			var columns = GridManager.GetUserView(viewType);

			var issuesFilter = ItemFilterManager.TransformFilter(HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(UserContext.User.Entity.Id, UserContext.Project.Entity.Id)));

			var issueTypeIdsIn = issuesFilter.ProjectsIn;

			var displayProperties = GridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(issuesFilter, ProjectManager, MetaManager), columns, issueTypeIdsIn);

			issuesModel.AllowSequencing = ((!CurrentCard.Locked || CurrentCard.CardData.EnableOthersToSequence) && CurrentCard.IsExisting) && !issuesFilter.ShowSLA;

			issuesModel.ShowSequencing = issuesFilter.ShowSequenced;

			issuesModel.ShowSLA = issuesFilter.ShowSLA;

			issuesModel.GroupDependencies = issuesFilter.GroupDependencies;

			issuesModel.GroupDependenciesOpen = issuesFilter.GroupDependenciesOpen;

			issuesModel.SequencedOpen = issuesFilter.SequencedOpen;

			issuesModel.Issues.Add(UserContext.Issue);

			issuesModel.Columns = GridManager.DescribeGridColumns(displayProperties);

			issuesModel.DisplayData = GridManager.GetDisplayData(issuesModel.Issues, issuesModel.Columns);

			issuesModel.Options = GridManager.DescribeGridOptions();

			var json = new JsonResponse { Success = true, Result = new { Html = RenderPartialViewToString("~/Views/Shared/DisplayTemplates/IssueDtoRow.cshtml", issuesModel), issuesModel.Issues.First().Id } }.ToJson();

			// This check to handle file uploads via ajax.
			// When we upload files via Jquery.iframe-transport.js, it requires a text/html response not application/json.

			json = json.Replace("<", "\\u003c").Replace(">", "\\u003e").Replace("&", "\\u0026");

			return Content(json, Request.Files.Count == 0 ? "application/json" : "text/html");
		}

		[HttpPost]
		public ActionResult SaveBulkUpdate()
		{
			if (!PermissionsManager.CanPerformBulkOperations(CurrentProject.Entity))
			{
				return JsonNoPermissions();
			}
			var items = Request["IssueIds"];

			if (!items.HasValue())
			{
				return JsonNoPermissions();
			}

			var issuesFilter = HttpSessionManager.GetFilter(CurrentCard.Id);

			if (issuesFilter == null) return JsonError("No filter");

			var issueFilterCriteria = ItemFilterManager.TransformFilter(issuesFilter);

			var projectIds = issueFilterCriteria.ProjectsIn;

			if (!projectIds.Contains(CurrentProject.Entity.Id))
			{
				return JsonError("Can only batch update current project");
			}

			var issueIds = items.SplitEntries('|');

			issueIds.Reverse();
			foreach (var id in issueIds)
			{
				var issueId = id;

				if (issueId != 0)
				{
					IssueManager.SaveEdits(this, ProjectTemplatePageType.BulkEdit, ref issueId, Request, true);
				}
			}
			LogProjectAudit(AreaVisibility.BulkUpdate, UserAction.Update);

			return JsonSuccess();
		}

		/**
		 * This gets called to render the bulkupdate view in the main page. This form appears on the left sidepanel
		 * and displays properties of a selected issue.
		 * Selected issues are sent from the client to the controller. Refer the .ts file and issues.html for exact
		 * workings of the code
		 */

		[HttpGet]
		public ActionResult BulkUpdate()
		{
			if (!PermissionsManager.CanPerformBulkOperations(CurrentProject.Entity))
			{
				return JsonNoPermissions();
			}
			var bulkModel = new BulkModel();

			// Get the filter in session for the current card
			var sessionFilter = HttpSessionManager.GetFilter(CurrentCard.Id);

			if (sessionFilter == null) return JsonError("No filter");

			var issuesFilter = ItemFilterManager.TransformFilter(sessionFilter);

			// Get the ids of projects returned by the filter

			var entityTypeIds = issuesFilter.ProjectsIn;

			// Check whether any of those ids is the same as that of the current project we're in.
			// If not, bulk updates are disallowed
			if (!entityTypeIds.Contains(CurrentProject.Entity.Id))
			{
				return JsonError("Can only batch update current project");
			}

			// Update the current filter to make the value equal to id of current project
			issuesFilter.Projects = CurrentProject.Entity.Id.ToString();

			// Get the fields associated with current project that are editable
			var fields = IssueFilterHelper.GetEditableFields(MetaManager.TypeGetAll(CurrentProject.Entity.TemplateId));

			fields.Sort((x, y) => x.Sequence.CompareTo(y.Sequence));

			// Create an issue dto object which will be passed along with the fields
			var issueDto = new IssueDto(new Issue { ProjectId = CurrentProject.Entity.Id }, CurrentProject.Entity);

			issueDto.Entity = IssueManager.SetDefaultValues(issueDto.Entity);

			// Render out the editable fields

			foreach (var field in fields)
			{
				var itemAction = ItemAction.Edit;

				if (field.Type == ScreenField.FieldType.ItemAttribute && Enum<ItemAttributeVisibility>.Parse(field.Id) == ItemAttributeVisibility.State)
				{
					itemAction = ItemAction.Transition;
				}
				var fieldModel = IssueManager.GetField(itemAction, field, CurrentProject.Entity.Id, issueDto, this, false);

				if (fieldModel != null)
				{
					bulkModel.Fields.Add(new Pair<string, BaseFieldModel>(fieldModel.Title, fieldModel));
				}
			}

			// Render the view into a string and return that string back to client
			return Json(new JsonResponse { Success = true, Message = "", Result = new { Html = RenderPartialViewToString("~/Views/Items/BulkUpdate.cshtml", bulkModel) } });
		}

		/// <summary>
		/// For right menu wizard, form data
		/// </summary>
		/// <returns></returns>
		[HttpGet]
		public ActionResult ImportDataPopup()
		{
			var model = new ImportDataModel();
			var projects = ProjectManager.GetActive().FindAll(p => PermissionsManager.CanPerformBulkOperations(p.Entity));
			if (projects.Count == 0)
			{
				return JsonNoPermissions();
			}
			var userFilteredProjectIds = GetFilteredProjects();
			if (userFilteredProjectIds != null && userFilteredProjectIds.Count > 0)
			{
				model.projectId = userFilteredProjectIds[0];
			}
			model.AvailableProjects = new SelectList(projects, "Entity.Id", "Entity.Name", model.projectId);
			model.initialLoad = true;
			return Json(new JsonResponse { Success = true, Message = "", Result = new { Html = RenderPartialViewToString("~/Views/Items/ImportDataWizard.cshtml", model) } });
		}
	}
}
