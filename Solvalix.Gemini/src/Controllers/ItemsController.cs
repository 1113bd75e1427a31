/*
 * Builds the issue list page. Items picks a filter from several sources: the session, a view-type
 * shortcut, the card's saved filter, a search term or query-string parameters. It stores the
 * result in session and in the card options, then renders the model that GetModel builds. GetModel
 * runs the filter, loads one page of issues plus optional sequenced or SLA-ordered issues, and
 * turns them into grid columns and display data. The export actions later rebuild the filter from
 * the session entry that Items wrote under the card's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Extensibility.Apps;
using MvcMiniProfiler;

namespace Solvalix.Gemini.Controllers
{
	/// <summary>
	/// Request validation is turned off so search text and query values with markup-like characters
	/// reach the actions, and OutputCache with location None keeps pages from being cached.
	/// </summary>
	[ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	public class ItemsController : BaseViewController
	{
		/// <summary>
		/// Sources are checked in order and later ones overwrite earlier ones: session filter, then
		/// viewType, then the card's saved filter, then either a search term or query-string
		/// parameters.
		/// </summary>
		[GeminiPageType(ProjectTemplatePageType.Items)]
		public ActionResult Items(string viewType, string s)
		{
		    // The default filter for the current user and project, used as the session fallback
		    // and as the base of every branch that replaces the filter.
		    var issuesFilter = new IssuesGridFilter(IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id));
		    issuesFilter.GroupDependencies = true;
		    // Sequenced items are shown by default only when a real card exists.
		    issuesFilter.ShowSequenced = CurrentCard.IsExisting;
            var filter = HttpSessionManager.GetFilter(CurrentCard.Id, issuesFilter);

            // A viewType shortcut drops the session filter and applies one restriction to the
            // default. For example "Assigned" lower-cases to "assigned" and limits Resources to
            // the current user's id as a string; unknown values keep the session filter.
            if (viewType.HasValue())
			{
				switch (viewType.ToLower())
				{
					case "assigned":
						filter = issuesFilter;
						filter.Resources = CurrentUser.Entity.Id.ToString();
						break;
					case "following":
						filter = issuesFilter;
						filter.WatchedBy = CurrentUser.Entity.Id;
						break;
					case "mytime":
						filter = issuesFilter;
						filter.TimeLoggedBy = CurrentUser.Entity.Id.ToString();
						break;
				}
			}

			// restrictFilter is set only when the card has stored Items options that parse. Any
			// exception during lookup or parsing leaves it false, so bad stored options are
			// ignored instead of failing the page.
			bool restrictFilter = false;
			IssuesGridFilter cardFilter = null;
            
            try
			{
				if (CurrentCard != null &&  CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Items.ToString()))
				{
					cardFilter = CurrentCard.Options[ProjectTemplatePageType.Items.ToString()].FromJson<IssuesGridFilter>();
					restrictFilter = true;
				}
			}
			catch
			{
				restrictFilter = false;
			}

            //if we have a card, and the card is in "all issues mode"
            if (CurrentCard.Id == -1)
			{
				//always load current project if we enter the "all issues" screen
				if(!IsSessionFilter() && CurrentCard.CardType == ProjectTemplatePageType.Items)
				{
					filter = new IssuesGridFilter(CurrentCard.Filter);
				}

				// Only the column layout is taken from the stored card options; every other
				// setting stays as chosen above.
				if (restrictFilter && cardFilter != null)
				{
					filter.DisplayColumns = cardFilter.DisplayColumns;
				}
			}

            // For a real card the same two rules apply, and because of the else-if chain the
            // search and query-string branches run only when this one does not.
            if (CurrentCard.IsExisting && CurrentCard.Id != -1)
            {
                if (!IsSessionFilter() && CurrentCard.CardType == ProjectTemplatePageType.Items)
                {
                    filter = new IssuesGridFilter(CurrentCard.Filter);
                }

                if (restrictFilter && cardFilter != null)
                {
                    filter.DisplayColumns = cardFilter.DisplayColumns;
                }
            }
            else if (HasQueryStringKeyWithValue("search"))
			{
				filter = issuesFilter;
				filter.SearchKeywords = Request["search"];

				// A numeric search that resolves to an existing issue, such as "1234", redirects
				// straight to that issue; otherwise the term is kept as a search.
				int issueId = filter.SearchKeywords.ToInt();
                
                if (issueId > 0)
				{
					var issue = IssueManager.Get(issueId);
					if (issue != null && issue.Entity.IsExisting)
					{
                        return Redirect(NavigationHelper.GetIssueUrl(UserContext, issue));
					}
				}

                // A term like "Region:North" splits at the first colon into field name "Region"
                // and text "North". "a:b:c" gives text "b:c", and an empty side on either part
                // leaves it a plain keyword search.
                if(filter.SearchKeywords.Contains(':'))
                {
                    var cfName = filter.SearchKeywords.Substring(0, filter.SearchKeywords.IndexOf(':'));
                    var textSearch = filter.SearchKeywords.Substring(filter.SearchKeywords.IndexOf(':') + 1);
                    if (cfName.HasValue() && textSearch.HasValue())
                    {
                        var custRes = CustomFieldManager.GetAll();
                        List<CustomFieldDto> customfields = custRes.FindAll(c => c.Entity.CanFilter && c.Entity.Name.Equals(cfName, StringComparison.InvariantCultureIgnoreCase));
                        // Matches are filterable custom fields whose names equal the prefix
                        // case-insensitively; with no match the whole term stays a keyword search.
                        if (customfields.Count > 0)
                        {
                            //check if we are searching for an empty value, if so, append start index
                            if (!textSearch.Contains('|'))
                            {
                                switch (customfields[0].Entity.Type)
                                {
                                    case "N":
                                    case "D":
                                        textSearch += '|';
                                        break;
                                    case "C":
                                    case "L":
                                    case "M":
                                    case "V":
                                    case "U":
                                        // && binds tighter than ||, so the lookup path always runs
                                        // for U, V and M, and for C and L only when the field is
                                        // not a static lookup and has a lookup name.
                                        if (!customfields[0].Entity.IsStaticLookup && customfields[0].Entity.LookupName.HasValue() || (customfields[0].Entity.Type == "U" || customfields[0].Entity.Type == "V" || customfields[0].Entity.Type == "M"))
                                        {
                                            var data = GeminiContext.CustomFields.LoadLookup(customfields[0].Entity, null, textSearch);
                                            // The typed text must equal a lookup value exactly,
                                            // ignoring case. If value "North" has key "7", the
                                            // search becomes "7|".
                                            var result = data.Find(l => l.Value.Equals(textSearch, StringComparison.InvariantCultureIgnoreCase));

                                            if(result != null )
                                                textSearch = result.Key + '|';
                                            else
                                                //we have no results, this is used for wildcard "-" but has no results, searching for items where this field is in a non-list value, but the string is not in the list
                                                textSearch = "-|1";
                                            
                                        }
                                        else
                                        {
                                            textSearch += '|';
                                        }
                                        break;

                                }
                            }

                            // Each matching field id is wrapped in pipes, so ids 4 and 9 give
                            // "|4|9|" and the value is tested against every same-named field. The
                            // Count check above ensures Aggregate never sees an empty sequence.
                            var cfString = '|' + customfields.Select(c => c.Entity.Id.ToString()).Aggregate((x, y) => x + '|' + y) + '|';
                            filter.CustomFieldsAcrossTemplates.Add(new Pair<string, string>(cfString, textSearch));
                            // The keyword text is cleared so the term is not also applied as a
                            // free-text search.
                            filter.SearchKeywords = String.Empty;
                        }
                    }
                }
            }
			else if( ( Request["card"].HasValue() ? Request.QueryString.Keys.Count > 1 : Request.QueryString.Keys.Count > 0 ) && !IsSessionFilter())
			{
				//populate filter
				filter = issuesFilter;

				// This branch needs at least one query key besides "card" (hence the count of 1
				// when card is present) and no session filter. Each parameter is applied only when
				// present.
				SetListFilter("types", q => filter.Types = q);
				SetListFilter("priorities", q => filter.Priorities = q);
				SetListFilter("severities", q => filter.Severities = q);
				SetListFilter("statuses", q => filter.Statuses = q);
				SetListFilter("resolutions", q => filter.Resolutions = q);
				SetListFilter("components", q => filter.Components = q);
				SetListFilter("versions", q => filter.Versions = q);
				SetListFilter("affectedversions", q => filter.AffectedVersions = q);
				SetListFilter("resources", q => filter.Resources = q);
                SetListFilter("projects", q => filter.Projects = q);

                // projectlabel runs after projects, so it wins when both are given; "3,5" becomes
                // "3|5" with no integer parsing.
                SetStringFilter("projectlabel", q => filter.Projects = q.Replace(",", "|"));

                SetStringFilter("keywords", q => filter.SearchKeywords = q);
				SetStringFilter("issues", q => filter.Issues = q);
				SetStringFilter("reportedby", q => filter.ReportedByUserId = q.ToInt());
				SetStringFilter("followedby", q => filter.WatchedBy = q.ToInt());

				SetStringFilter("includeclosed", q => filter.IncludeClosed = q.ToBool());

				SetStringFilter("groupdependencies", q => filter.GroupDependencies = q.ToBool());
				SetStringFilter("groupdependenciesopen", q => filter.GroupDependenciesOpen = q.ToBool());

				SetStringFilter("sequenceditems", q => filter.ShowSequenced = q.ToBool());
				SetStringFilter("sequencedopen", q => filter.SequencedOpen = q.ToBool());
				SetStringFilter("slaitems", q => filter.ShowSLA = q.ToBool());
				// An options value is parsed to a SystemFilterTypes value, with None as the
				// fallback.
				SetStringFilter("options", q => filter.SystemFilter = q.ToEnum(IssuesFilter.SystemFilterTypes.None));

				SetStringFilter("createdfrom", q => filter.CreatedAfter = q);
				SetStringFilter("createdto", q => filter.CreatedBefore = q);
				SetStringFilter("revisedfrom", q => filter.RevisedAfter = q);
				SetStringFilter("revisedto", q => filter.RevisedBefore = q);
				SetStringFilter("closedfrom", q => filter.InitialClosedDate = q);
				SetStringFilter("closedto", q => filter.FinalClosedDate = q);
				SetStringFilter("resolvedfrom", q => filter.InitialResolvedDate = q);
				SetStringFilter("resolvedto", q => filter.FinalResolvedDate = q);
				SetStringFilter("startfrom", q => filter.InitialStartDate = q);
				SetStringFilter("startto", q => filter.FinalStartDate = q);
				SetStringFilter("duefrom", q => filter.InitialDueDate = q);
				SetStringFilter("dueto", q => filter.FinalDueDate = q);

				//old way
				SetStringFilter("group", q => filter.GroupDependencies = q.ToBool());
				// These older names are applied after the newer ones, so when both forms are given
				// the older parameter's value is kept.
				SetStringFilter("groupopen", q => filter.GroupDependenciesOpen = q.ToBool());
				SetStringFilter("sequence", q => filter.ShowSequenced = q.ToBool());
				SetStringFilter("seqopen", q => filter.SequencedOpen = q.ToBool());
				SetStringFilter("sla", q => filter.ShowSLA = q.ToBool());
			}

			// The user's page size is capped by the configured maximum, e.g. 100 and 50 give 50.
			int perPage = Math.Min(CurrentUser.GetSettings().PageSize, Config.MaxItemsPerPage);
			int total;

			//need to override and transform here
			filter.SavedFromProjectId = CurrentProject.Entity.Id;

            
			// The filter is stored under the card's id, which GetFilter reads for exports, and
			// also under 0.
			HttpSessionManager.SetFilter(CurrentCard.Id, filter);
			HttpSessionManager.SetFilter(0, filter);

			// Only a non-empty column list is saved as the display columns. Otherwise the user's
			// default view columns are set after the session writes, on a new filter built from
			// this one.
			if (filter.DisplayColumns.Count > 0)
			{
                HttpSessionManager.SetDisplayColumns(0, CurrentCard == null ? 0 : CurrentCard.Id, filter.DisplayColumns);
			}
			else
			{
				//we have no cols
				//set default user config
			    filter = new IssuesGridFilter(filter);
				filter.DisplayColumns = GridManager.GetUserViewColumns(ProjectTemplatePageType.Items);
			}

			// The final filter is saved as JSON under the same Items key that is read back at the
			// top of this action and in GetFilter.
			CurrentCard.Options[ProjectTemplatePageType.Items.ToString()] = filter.ToJson();

			//log audit if we went to project items
			LogProjectAudit(AreaVisibility.Items, UserAction.View);

			// Page 0 is the first page; the total count is only used inside the model's pager.
			return View(GetModel(filter, 0, perPage, out total));
		}


		/// <summary>
		/// The setter runs only when the parameter has a value, so absent or empty parameters leave
		/// the filter field as it was.
		/// </summary>
		private void SetStringFilter(string queryString, Action<string> setField)
		{
			string res = Request[queryString];
			if (res.HasValue())
			{
				setField(res);
			}
		}

		/// <summary>
		/// The value is parsed to integers and passed on pipe-delimited, e.g. 3 and 7 become "3|7";
		/// nothing is set if parsing yields no integers.
		/// </summary>
		private void SetListFilter(string queryString, Action<string> setField)
		{
			string res = Request[queryString];
			if (res.HasValue())
			{
				var list = res.ToIntList();
				if(list.Count > 0)
				{
					//setting a filter value with no results could have adverse effects (for example, sequenced in JSON, where empty list breaks)
					setField(list.ToDelimited("|"));
				}
			}
		}


		/// <summary>
		/// Runs the query with the transformed filter but reads sequencing, SLA, grouping and sort
		/// flags from the filter as passed in, then fills an ItemsGridModel.
		/// </summary>
		private ItemsGridModel GetModel(IssuesFilter filter, int page, int perPage, out int total)
		{
			IssuesFilter transformedfilter = ItemFilterManager.TransformFilter(filter);

			SetCurrentProjectFromFilter(transformedfilter);

			var profiler = MiniProfilerHelper.Current;

			List<IssueDto> issues;

			List<IssueDto> sequencedIssues = new List<IssueDto>();

			using (profiler.Step("Get issues"))
			{
				//load issues based on filter
				issues = IssueManager.GetFiltered(transformedfilter, page, perPage, out total);

				// Sequenced ordering takes precedence, so SLA ordering is used only when
				// sequencing is off.
				if (filter.ShowSequenced)
				{
					//ordered user sequenced items within a filtered context
					WorkspaceIssueSequence sequenced = NavigationCardsManager.GetSequencedIssues(CurrentCard);
					sequencedIssues = IssueManager.GetSequenced(sequenced, filter, issues);
				}
				else if (filter.ShowSLA)
				{
					//sequenced by sla dates
					sequencedIssues = IssueManager.GetSLASequenced(filter, issues);
				}
			}

			List<int> projects = transformedfilter.ProjectsIn;
			List<string> properties = new List<string>();

            List<ScreenField> views = GridManager.GetUserView(ProjectTemplatePageType.Items);

            //add columns
            using (profiler.Step("Get Column Properties"))
            {
                // Column properties depend on the types aggregated from the filter, the user's
                // view and the projects in the transformed filter.
                properties = GridManager.GetDisplayProperties(IssueFilterHelper.AggregateTypes(filter, ProjectManager, MetaManager), views, projects);
            }

            //setup grid for displaying
            var columns = GridManager.DescribeGridColumns(properties, 0, GridFormatter.Html);

            //grab the raw data for display
			var data = GridManager.GetDisplayData(issues, columns, GridFormatter.Html);
			// Both grids share one column set so their rows line up.
			var sequencedData = GridManager.GetDisplayData(sequencedIssues, columns, GridFormatter.Html);

			ItemFilterManager.SetSortedColumns(columns, filter);

			using (profiler.Step("Get model"))
			{
				ItemsGridModel model = GetModel<ItemsGridModel>(new HeaderTextItem(GetResourceTemplate(ResourceKeys.Items), GetCurrentProjectAuthorityUrl(ProjectTemplatePageType.Items)));

				//cant sequence if a project item is locked and we cant edit it
				model.ShowSequencing = filter.ShowSequenced;
				// Sequencing is allowed only for a real card outside SLA mode, and either the card
				// is unlocked or its owner lets others sequence.
				model.AllowSequencing = (!CurrentCard.Locked || CurrentCard.CardData.EnableOthersToSequence) && CurrentCard.IsExisting && !filter.ShowSLA;
				model.ShowSLA = filter.ShowSLA;
				model.GroupDependencies = filter.GroupDependencies;
				model.GroupDependenciesOpen = filter.GroupDependenciesOpen;
				model.SequencedOpen = filter.SequencedOpen;

				model.Issues = issues;
				model.DisplayData = data;
				model.SequencedIssues = sequencedIssues;
				model.SequencedData = sequencedData;
				model.CanPerformBulkOperations = CanPerformBulkOperations(projects);
				model.Columns = columns;
				model.Options = GridManager.DescribeGridOptions();
				// The page index here starts at 0, so the pager gets page + 1 as its page number.
				model.Pager = new PagerDto(string.Empty, string.Empty, total, perPage, page + 1, issues.Count);

				//re populate
                model.Filter = IssueFilterHelper.PopulateModel(model.Filter, filter, transformedfilter, PermissionsManager, ItemFilterManager, IssueFilterHelper.GetViewableFields(transformedfilter, ProjectManager, MetaManager));

				model.Filter.PageSize = perPage;
				model.Ajax = true;

                return model;
			}

		}

		/// <summary>
		/// Exports the current filter in the requested format, "xls" by default.
		/// </summary>
		public ActionResult PrepareExport(string option = "xls")
		{
			return ExportToExcel(GetFilter(), ProjectTemplatePageType.Items, option);
		}

        public ActionResult PrepareExportXlsx(string template, string fileExtension = "xlsx")
        {
            return ExportToExcelXlsx(GetFilter(), ProjectTemplatePageType.Items, template, fileExtension);
        }

		/// <summary>
		/// Rebuilds the filter from the session entry for the current card, with the card's own
		/// filter as fallback. If anything throws, it falls back to the session entry with a
		/// default project filter.
		/// </summary>
		private IssuesGridFilter GetFilter()
		{
			IssuesGridFilter filter = new IssuesGridFilter();

			try
			{
				filter = new IssuesGridFilter(HttpSessionManager.GetFilter(CurrentCard.Id, CurrentCard.Filter));
				if (filter == null)
				{
                    filter = CurrentCard.Options[ProjectTemplatePageType.Items.ToString()].FromJson<IssuesGridFilter>();
				}
			}
			catch (Exception)
			{
				filter = new IssuesGridFilter(HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id)));
			}

			return filter;
		}
	}
}
