/*
 * Serves the AJAX calls behind the item grid: filter editor boxes, running and paging filters,
 * choosing and reordering grid columns, expanding an issue's dependants and hand-ordering issues
 * within a card. Most actions parse a posted filter string with IssueFilterHelper.GetFilter,
 * transform it through ItemFilterManager, set the current project from it, and render a partial
 * view into a JsonResponse. Filters are kept in the HTTP session under the current card's Id and
 * again under 0. Column changes are also written into the card's Workspace option JSON and saved
 * through NavigationCardsManager. GetModel and GetHierarchyIssuesModel build the row, column and
 * display data for the grid actions.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Controllers.Api;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons;
using System.Linq;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Foundation.Commons.Extensions;
using MvcMiniProfiler;

namespace Solvalix.Gemini.Controllers
{
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[ValidateInput(false)]
	public partial class AjaxItemsController : BaseAjaxController
	{
		#region Filter

		/// <summary>
		/// Returns the editor HTML for one filter field and echoes the field name back as FieldId.
		/// The transformed filter sets the current project and feeds the editor box.
		/// </summary>
		public ActionResult NewFilterBox(string field, string filter)
		{
			var _filter = ItemFilterManager.TransformFilter(IssueFilterHelper.GetFilter(filter, UserContext));

			SetCurrentProjectFromFilter(_filter);

			var editor = IssueFilterHelper.GetFilterBox(ItemFilterManager, field, _filter);

			return Json(new JsonResponse()
			{
				Result = new { Editor = RenderPartialViewToString(editor.Editor, editor), FieldId = field },
				Success = true
			});
		}

		/// <summary>
		/// Rebuilds the instant-filter panel after the project selection changes, and returns its
		/// HTML together with the fields it can show.
		/// </summary>
		public ActionResult ProjectChanged(string filter)
		{
			var originalFilter = IssueFilterHelper.GetFilter(filter, UserContext);
			var _filter = ItemFilterManager.TransformFilter(originalFilter);

			SetCurrentProjectFromFilter(_filter);

            // The transformed filter is stored under the current card's Id and under 0, as
            // ExecuteFilter also does. GetGridColumns reads the card-keyed entry.
            HttpSessionManager.SetFilter(CurrentCard.Id, _filter);
			HttpSessionManager.SetFilter(0, _filter);

			InstantItemFilterModel instantFilter = new InstantItemFilterModel();

			// Viewable fields are computed from the transformed filter, while PopulateModel
			// receives both the original and the transformed filter.
			instantFilter = IssueFilterHelper.PopulateModel(instantFilter, originalFilter, _filter, UserContext.PermissionsManager, ItemFilterManager, IssueFilterHelper.GetViewableFields(_filter, ProjectManager, MetaManager), true);

			var view = RenderPartialViewToString("~/Views/Shared/InstantFilterProject.cshtml", instantFilter);

			return Json(
				new JsonResponse()
				{
					Success = true,
					Result = new
					{
						Editor = view,
						AvailableFields = instantFilter.AvailableFields
					}
				});
		}
		#endregion
		#region Grid

        /// <summary>
        /// Runs a posted filter and returns the first page of the grid together with the navigation
        /// card that describes the view.
        /// </summary>
        [CompressFilter]
        public ActionResult ExecuteFilter(string filterForm, string pageSize)
        {
            var originalFilter = new IssuesGridFilter(IssueFilterHelper.GetFilter(filterForm, UserContext));

            int total;
            // The requested size is capped by Config.MaxItemsPerPage: with "500" and a maximum of
            // 100 it becomes 100. A result of zero or less leaves the stored setting alone.
            int currentPageSize = Math.Min(pageSize.ToInt(), Config.MaxItemsPerPage);

            // Settings are written only when the size differs. They are reloaded from UserManager,
            // saved, then mirrored into CurrentUser.Entity.Settings so that
            // CurrentUser.GetSettings() on the render path sees the new size.
            if (currentPageSize > 0 && CurrentUser.GetSettings().PageSize != currentPageSize)
            {
                var settings = UserManager.Get(CurrentUser.Entity.Id).GetSettings();
                settings.PageSize = currentPageSize;

                UserManager.UpdateSettings(CurrentUser.Entity.Id, settings);
                CurrentUser.Entity.Settings = settings.ToJson();
            }

            HttpSessionManager.SetFilter(CurrentCard.Id, originalFilter);
            HttpSessionManager.SetFilter(0, originalFilter);

            NavigationCard card = null;

            // The card is a copy and is not saved here; it goes back to the client in the
            // response. Its Workspace option JSON is overwritten only when the option exists and
            // the card belongs to the current user (non-null UserId). Otherwise just Filter is
            // set.
            if (CurrentCard.IsExisting)
            {
                card = new NavigationCard(CurrentCard);

                if (card.Options.ContainsKey(ProjectTemplatePageType.Workspace.ToString()))
                {
                    if (card.UserId == CurrentUser.Entity.Id && card.UserId != null)
                    {
                        card.Options[ProjectTemplatePageType.Workspace.ToString()] = originalFilter.ToJson();
                        card.Filter = originalFilter;
                    }
                    else
                    {
                        card.Filter = originalFilter;
                    }
                }
                else
                {
                    card.Filter = originalFilter;
                }
            }
            else
            {
                // Without an existing card, an unsaved Workspace card is built for the current
                // user and project, with the filter stored as its Workspace option.
                card = new NavigationCard();
                card.UserId = CurrentUser.Entity.Id;
                card.ProjectId = CurrentProject.Entity.Id;
                card.CardType = ProjectTemplatePageType.Workspace;
                card.Url = NavigationHelper.GetWorkspaceUrl(card.CardType, "", "");
                card.Options[ProjectTemplatePageType.Workspace.ToString()] = originalFilter.ToJson();
                card.Filter = originalFilter;
            }

            JsonResponse response;

            // When the request carries an RF value, grid rendering is skipped and only the card is
            // returned.
            if (Request["RF"].HasValue())
            {
                response = new JsonResponse() { Success = true, Result = new { Grid = "", Card = card } };
            }
            else
            {
                // Always page 0 at the user's stored page size; the out total is not used here.
                response = new JsonResponse() { Success = true, Result = new { Grid = RenderPartialViewToString("~/Views/Items/IssuesGrid.cshtml", GetModel(originalFilter, 0, CurrentUser.GetSettings().PageSize, out total)), Card = card } };
            }

            return Json(response);
        }

		/// <summary>
		/// Renders one page of the grid for a zero-based page number, using the user's page size.
		/// </summary>
		[CompressFilter]
		public ActionResult GetPage(string filterForm, int page)
		{
			IssuesFilter filter = IssueFilterHelper.GetFilter(filterForm, UserContext);

			int total;

			var currentPageSize = CurrentUser.GetSettings().PageSize;
			var model = GetModel(filter, page, currentPageSize, out total);

			// && binds tighter than ||. With size 25 and total 60, page 2 (50) passes and page 3
			// (75) fails. A total of 0 lets any page through unless the product is negative. The
			// model is built before this check.
			if (total != 0 && page * currentPageSize >= total || page * currentPageSize < 0)
			{
				return JsonError("Invalid Page!");
			}
			// Page comes from Pager.CurrentPage, which GetModel sets to page + 1, so it is
			// one-based.
			var response = new JsonResponse() { Success = true, Result = new { Grid = RenderPartialViewToString("~/Views/Items/IssuesGrid.cshtml", model), Page = model.Pager.CurrentPage } };

			return Json(response);
		}

		#region Grid Columns

		/// <summary>
		/// Moves a column from one position to another in the user's view. For Workspace views it
		/// refreshes the session columns, and it mirrors the result into an existing card.
		/// </summary>
		public ActionResult ReorderGridColumns(string from, string to, ProjectTemplatePageType viewType)
		{
			BeginTransaction();
			var results = GridManager.ReorderUserView(from, to,viewType);

			if(results != null && viewType==ProjectTemplatePageType.Workspace)
			{
				HttpSessionManager.SetDisplayColumns(0, CurrentCard.Id, results);
			}

			if (CurrentCard.IsExisting)
			{
				var columns = new IssuesGridFilter();
				// Any exception while reading or parsing the card's Workspace option, or a null
				// result, falls back to an empty IssuesGridFilter. In that case only
				// DisplayColumns is kept in what gets written back.
				try
				{
					columns = CurrentCard.Options[ProjectTemplatePageType.Workspace.ToString()].FromJson<IssuesGridFilter>();

					if (columns == null)
						columns = new IssuesGridFilter();
				}
				catch { }

				// This writes into the Workspace option whatever viewType was reordered, and
				// results may be null here.
				columns.DisplayColumns = results;
				CurrentCard.Options[ProjectTemplatePageType.Workspace.ToString()] = columns.ToJson();

				NavigationCardsManager.Update(CurrentCard, true, true);
			}

			return JsonSuccess(results);
		}
		
		/// <summary>
		/// Rebuilds the user's column view from the ticked columns in the posted model, saves it,
		/// and mirrors it into the session and the card like ReorderGridColumns.
		/// </summary>
		public ActionResult SetGridColumns(ColumnsModel columnsModel, ProjectTemplatePageType viewType)
		{
			var selected = columnsModel.Columns.FindAll(c => c.IsSelected);
			var currentView = GridManager.GetUserViewColumns(viewType);
			var projectId = CurrentProject.Entity.Id==0 ? (int?)null : CurrentProject.Entity.Id;

			int sequence = 0;

			// Entries flagged Removed or Forced are dropped before matching, so they never reach
			// the saved view.
			currentView.RemoveAll(ai => ai.Removed == true);
			currentView.RemoveAll(ai => ai.Forced == true);

			// Columns the user unticked leave the view (nothing else marks them Removed).
			currentView.RemoveAll(a => !selected.Exists(field => a.CustomFieldId != null && a.CustomFieldId == field.ItemId || a.Attribute != null && ((int)a.Attribute) == field.ItemId.ToInt()));

			// A view entry matches a column when its CustomFieldId equals the column's ItemId, or
			// its Attribute's integer value equals ItemId.ToInt(). Ticked columns with no match
			// become new entries.
			var newFields = selected.FindAll(field => !currentView.Exists(a => a.CustomFieldId != null && a.CustomFieldId == field.ItemId || a.Attribute != null && ((int)a.Attribute) == field.ItemId.ToInt()));

			foreach (var field in newFields)
			{
				var viewField = new UserIssuesView { UserId = CurrentUser.Entity.Id, ProjectId = projectId, Sequence = 999, ViewType = viewType };

				// An ItemId starting with "cf_" is a custom field; any other ItemId is read as an
				// integer attribute. Sequence 999 is only a placeholder until renumbering.
				if (field.ItemId.StartsWith("cf_", StringComparison.InvariantCulture))
				{
					viewField.CustomFieldId = field.ItemId;
				}
				else
				{
					viewField.Attribute = (ItemAttributeVisibility)field.ItemId.ToInt();
				}

				currentView.Add(viewField);
			}

			// Kept entries stay in their order and new ones follow, numbered 1..n; kept A, B and
			// new C become 1, 2, 3.
			currentView.ForEach(viewField => { viewField.Sequence = ++sequence; viewField.Saved = true; });

			// A current project Id of 0 is saved with a null project Id.
			GeminiContext.UserIssuesViews.Save(CurrentUser.Entity.Id, projectId,viewType, currentView);

			if (viewType == ProjectTemplatePageType.Workspace)
			{
				HttpSessionManager.SetDisplayColumns(0, CurrentCard.Id, currentView);
			}


			if (CurrentCard.IsExisting)	
			{
				var columns = new IssuesGridFilter();
				try
				{
					columns = CurrentCard.Options[ProjectTemplatePageType.Workspace.ToString()].FromJson<IssuesGridFilter>();
					if (columns == null)
						columns = new IssuesGridFilter();
				}
				catch { }

				columns.DisplayColumns = currentView;
				CurrentCard.Options[ProjectTemplatePageType.Workspace.ToString()] = columns.ToJson();

				NavigationCardsManager.Update(CurrentCard, true, true);
			}

			return JsonSuccess(currentView);
		}

		/// <summary>
		/// Renders the column selector for the filter stored under the current card. If the session
		/// has none, it falls back to a project filter for the current user and project.
		/// </summary>
		public ActionResult GetGridColumns(ProjectTemplatePageType viewType)
		{
			// rebuild the filter based on whats currently stored in the session
			IssuesFilter filter = ItemFilterManager.TransformFilter(HttpSessionManager.GetFilter(CurrentCard.Id) ?? IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id));

			ColumnsModel columnsModel = new ColumnsModel();

			SetCurrentProjectFromFilter(filter);

			// Available columns are limited to the filter's projects and aggregated types, with
			// the user's current view marking what is chosen.
			columnsModel.Columns = GridManager.GetAvailableColumns(filter.ProjectsIn, IssueFilterHelper.AggregateTypes(filter, ProjectManager, MetaManager), GridManager.GetUserView(viewType));

			var columns = RenderPartialViewToString("~/Views/Items/ColumnSelector.cshtml", columnsModel);

			return JsonSuccess(columns);
		}
		#endregion

		#endregion

		#region Hierarchy
		/// <summary>
		/// Returns the row HTML for the dependants of the current issue, for expanding it in the
		/// grid.
		/// </summary>
		public ActionResult FetchDependants(string filter)
		{
			// getting as of in case we are viewing in the past
			IssuesFilter issuesFilter = IssueFilterHelper.GetFilter(filter, UserContext);

			// The untransformed filter drives the hierarchy lookup. The filter string is parsed
			// again and transformed for the row model.
			var hierarchy = IssueManager.GetHierarchy(CurrentIssue.Entity, issuesFilter, issuesFilter.AsOf);

			hierarchy.RemoveAt(0); // remove first item as this is parent issue which has already been drawn

			// ParentIndex carries the parent issue's Id, so the client knows which row the
			// returned rows belong under.
			var response = new JsonResponse()
			{
				Success = true,
				Result = new
				{
					ParentIndex = CurrentIssue.Entity.Id,
					HTML = RenderPartialViewToString("~/Views/Shared/DisplayTemplates/IssueDtoRow.cshtml", GetHierarchyIssuesModel(ItemFilterManager.TransformFilter(IssueFilterHelper.GetFilter(filter, UserContext)), hierarchy))
				}
			};

			return Json(response);
		}

		#endregion

		#region Utility

        /// <summary>
        /// Builds the grid model for one zero-based page. Issues are fetched with the filter as
        /// given, while the project and the columns use the transformed filter; total comes from
        /// the filtered query.
        /// </summary>
        private ItemsGridModel GetModel(IssuesFilter filter, int page, int perPage, out int total)
        {
            var issuesFilter = ItemFilterManager.TransformFilter(filter);
            SetCurrentProjectFromFilter(issuesFilter);

            var profiler = MiniProfilerHelper.Current;

            List<IssueDto> issues = null;
            List<IssueDto> sequencedIssues = new List<IssueDto>();

            using (profiler.Step("Get issues"))
            {
                issues = IssueManager.GetFiltered(filter, page, perPage, out total);

                // ShowSequenced wins over ShowSLA. With neither set, the sequenced list stays
                // empty.
                if (filter.ShowSequenced)
                {
                    var sequence = NavigationCardsManager.GetSequencedIssues(CurrentCard);

                    sequencedIssues = IssueManager.GetSequenced(sequence, filter, issues);
                }
                else if (filter.ShowSLA)
                {
                    sequencedIssues = IssueManager.GetSLASequenced(filter, issues);
                }
            }

            List<string> displayProperties = new List<string>();
            List<ScreenField> displayColumns = GridManager.GetUserView(ProjectTemplatePageType.Workspace);

            List<int> projectFilter;

            using (profiler.Step("Get Column Properties"))
            {
                projectFilter = issuesFilter.ProjectsIn;
                displayProperties = GridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, ProjectManager, MetaManager), displayColumns, projectFilter);
            }

            var columns = GridManager.DescribeGridColumns(displayProperties, 0, GridFormatter.Html);

            using (profiler.Step("Get model"))
            {
                var model = new ItemsGridModel();

                model.ShowSequencing = filter.ShowSequenced;
                // Sequencing is allowed only on an existing card that is unlocked or lets others
                // sequence, and never in SLA mode.
                model.AllowSequencing = (!CurrentCard.Locked || CurrentCard.CardData.EnableOthersToSequence) && CurrentCard.IsExisting && !filter.ShowSLA;
                model.ShowSLA = filter.ShowSLA;
                model.GroupDependencies = filter.GroupDependencies;
                model.GroupDependenciesOpen = filter.GroupDependenciesOpen;
                model.SequencedOpen = filter.SequencedOpen;
                model.CurrentPageCard = CurrentCard;

                model.Issues = issues;
                // Normal and sequenced rows are formatted with the same column set.
                model.DisplayData = GridManager.GetDisplayData(issues, columns, GridFormatter.Html);
                model.SequencedIssues = sequencedIssues;
                model.SequencedData = GridManager.GetDisplayData(sequencedIssues, columns, GridFormatter.Html);

                model.CanPerformBulkOperations = CanPerformBulkOperations(projectFilter);

                // Sort markers are applied to the columns before the model takes them.
                ItemFilterManager.SetSortedColumns(columns, filter);
                model.Columns = columns;
                model.Options = GridManager.DescribeGridOptions();
                // The pager is one-based: page 0 becomes current page 1.
                model.Pager = new Commons.Dto.PagerDto("", "", total, perPage, page + 1, issues.Count);
                model.Filter = new InstantItemFilterModel();
                model.Filter.PageSize = perPage;

                return model;
            }
        }

        /// <summary>
        /// Builds the row model for a dependant hierarchy, keeping hierarchy order while taking
        /// fresh issue data from a filtered query.
        /// </summary>
        private ItemsGridModel GetHierarchyIssuesModel(IssuesFilter filter, List<Pair<int, IssueDto>> hierarchy)
        {
            List<string> displayProperties = new List<string>();
            List<ScreenField> displayColumns = GridManager.GetUserView(ProjectTemplatePageType.Workspace);
            List<int> projectFilter = ItemFilterManager.TransformFilter(filter).ProjectsIn;

            displayProperties = GridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, ProjectManager, MetaManager), displayColumns, projectFilter);

            var buildFilter = new IssuesFilter();
            buildFilter.IncludeClosed = true;

            var buffer = new System.Text.StringBuilder();

            // Ids are joined with a trailing pipe: issues 12 and 15 give "12|15|". The query
            // includes closed issues and uses the caller's AsOf.
            hierarchy.ForEach(h =>
            {
                buffer.AppendFormat("{0}|", h.Value.Entity.Id);
            });

            buildFilter.Issues = buffer.ToString();
            buildFilter.AsOf = filter.AsOf;


            var model = new HierarchyGridModel();
            model.ShowSequencing = filter.ShowSequenced;
            model.AllowSequencing = (!CurrentCard.Locked || CurrentCard.CardData.EnableOthersToSequence) && CurrentCard.IsExisting && !filter.ShowSLA;
            model.ShowSLA = filter.ShowSLA;
            model.CurrentPageCard = CurrentCard;

            var issues = IssueManager.GetFiltered(buildFilter, false);

            model.Issues = hierarchy.Select(h => h.Value).ToList();

            // Each fetched issue replaces the hierarchy entry with the same Id. Entries the query
            // does not return keep their hierarchy DTO.
            foreach (var issue in issues)
            {
                var index = model.Issues.FindIndex(i => i.Entity.Id == issue.Entity.Id);
                if (index != -1)
                    model.Issues[index] = issue;
            }

            model.Columns = GridManager.DescribeGridColumns(displayProperties, 0, GridFormatter.Html);
            model.Options = GridManager.DescribeGridOptions();
            model.DisplayData = GridManager.GetDisplayData(model.Issues, model.Columns, GridFormatter.Html);

            // Maps each issue Id to the integer key paired with it in the hierarchy.
            foreach (var item in hierarchy)
            {
                model.DependancySpacing.Add(item.Value.Entity.Id, item.Key);
            }

            return model;
        }
		#endregion

		#region Sequencing

		/// <summary>
		/// Moves or removes an issue in the card's manual order. It returns null whether it saves
		/// or not.
		/// </summary>
		public ActionResult SequenceIssue(int issueId, int afterIssueId, int newIndex, int oldIndex)
		{
			if (CurrentCard.Locked && !CurrentCard.CardData.EnableOthersToSequence)
				return null;

			var sequence = NavigationCardsManager.GetSequencedIssues(CurrentCard);

			if (sequence == null)
			{
				// A new sequence is keyed to the originating card when OriginatorCardId is above
				// 0, and otherwise to the current card.
				sequence = new WorkspaceIssueSequence { CardId = CurrentCard.OriginatorCardId.GetValueOrDefault() > 0 ? CurrentCard.OriginatorCardId.Value : CurrentCard.Id };
			}

			sequence.Sequence.RemoveAll(p => p.First == issueId);

			// newIndex must not exceed the list length after removal, as List.Insert requires. -2
			// appends, and any other negative value only removes the issue.
			if (newIndex > -1)
			{
				sequence.Sequence.Insert(newIndex, new Pair<int, int>(issueId, newIndex)); // insert is 0 based
			}
			else if (newIndex == -2)
			{
				sequence.Sequence.Add(new Pair<int, int>(issueId, newIndex));
			}

			int order = 1;

			// Renumbers positions from 1: for [5,7,9] with 9 moved to index 0 the list becomes
			// [9,5,7] with positions 1, 2, 3.
			sequence.Sequence.ForEach(p => p.Second = order++);

			NavigationCardsManager.SaveSequencedIssues(sequence);

			return null;
		}
		#endregion
	}
}
