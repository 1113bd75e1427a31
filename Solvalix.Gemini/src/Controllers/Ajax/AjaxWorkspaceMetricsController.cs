/*
 * Answers an AJAX POST with pre-rendered HTML for the workspace metrics dashboard. GetMetrics
 * turns the posted filter JSON into an issues filter for the current user, loads the matching
 * issues, and passes both to GetModel. GetModel walks the current card's dashboard keys in order
 * and appends one widget per recognised key, each pairing a partial view path with a breakdown,
 * progress, dates, times or burndown model. Within one GetModel call, three burndown models
 * (count, hours and points) are fetched lazily and shared, so each kind is built at most once
 * however many keys need it. The same model then feeds both the metrics view and the toolbar view,
 * which are returned together in one JSON payload.
 */
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using static Solvalix.Gemini.Commons.Constants;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Core;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Controls the AJAX requests for the Metrics
    /// </summary>
    [OutputCache(Location = System.Web.UI.OutputCacheLocation.None, NoStore = false, Duration = 0)]
    [ValidateInput(false)]
	[SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
	public class AjaxWorkspaceMetricsController : BaseAjaxController
	{
		/// <summary>
		/// Gets back HTML for a metrics request
		/// </summary>
		/// <param name="filter">JSON containing current user filters</param>
		/// <returns>Pre-rendered HTML for (gemini_dashboard.render) notifcation</returns>
		[HttpPost]
		public ActionResult GetMetrics(string filter)
		{
			// The raw JSON is resolved against UserContext, so the same filter text can yield
			// different issues for different users.
			var issuesFilter = IssueFilterHelper.GetFilter(filter, UserContext);
            var issuesDto = IssueManager.GetFiltered(issuesFilter, false);
			
			// A single model instance is built once and rendered twice below, so the metrics body
			// and the toolbar always describe the same issue set.
			var wmm = GetModel(issuesFilter, issuesDto);

			// onSuccess and onError carry the names of client-side script functions for the caller
			// to invoke, not server callbacks.
			return JsonSuccess(new { metricsContent = RenderPartialViewToString("~/Views/Workspace/Metrics/Metrics.cshtml", wmm), onSuccess = "gemini_dashboard.render", onError = "gemini_dashboard.hide", toolbarContent = RenderPartialViewToString("~/Views/Workspace/Metrics/MetricsToolbar.cshtml", wmm) });
		}

        /// <summary>
        /// Builds the dashboard model from a filter and the issues it already matched. Widgets
        /// appear in the order of CurrentCard's dashboard keys. A key listed twice yields two
        /// widgets, though any burndown model behind them is computed only once. With an empty item
        /// list, the breakdowns for type, priority, severity, status, resolution and version add no
        /// widget, while the count and progress widgets still appear with zeros.
        /// </summary>
        public WorkspaceMetricsModel GetModel(IssuesFilter filter, List<IssueDto> items)
        {
            // Lazy cache for the burndown model built with CountTypes.Count; the date, time,
            // items-burndown, items-burnup and items-velocity keys all share it.
            RoadmapModel model = null;
            // Lazy cache for the CountTypes.Hours burndown model, shared by the burndown, burnup
            // and velocity hours keys.
            RoadmapModel velocityModel = null;
            // Lazy cache for the CountTypes.Points burndown model, shared by the three points
            // keys.
            RoadmapModel velocityItemsModel = null;

            var wmm = new WorkspaceMetricsModel();

            // The card travels with the model so the views can read the card's own settings
            // alongside the widgets.
            wmm.CurrentPageCard = CurrentCard;

            foreach (var card in CurrentCard.CardData.Dashboard.Items)
            {
                switch (card)
                {
                    case "type":
                        // Only issues whose Type attribute the user may see in a list are counted,
                        // grouped by type value. For example, types Bug, Bug and Task give Bug 2
                        // and Task 1.
                        var typeIssueGroup = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Type, t.Project, t)).GroupBy(t => t.Type).Select(g => new { Label = g.Key, Count = g.Count() });

                        var typeBreak = new BreakdownModel();
                        typeBreak.Title = GetResource(ResourceKeys.Type, Resourcing.Resources);
						typeBreak.Id = "type";
						
                        foreach (var i in typeIssueGroup)
                        {
                            typeBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });                           
                        }
                        
                        // If every issue is hidden by the permission check, or there are no issues
                        // at all, no groups exist and the pie is left out rather than drawn empty.
                        if(typeBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", typeBreak));
                        
                        break;
                    case "priority":
                        // Same pattern as the type pie, applied to the Priority attribute and its
                        // visibility rule.
                        var priorityIssueGroup = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Priority, t.Project, t)).GroupBy(t => t.Priority).Select(g => new { Label = g.Key, Count = g.Count() });

                        var priorityBreak = new BreakdownModel();
                        priorityBreak.Title = GetResource(ResourceKeys.Priority, Resourcing.Resources);
						priorityBreak.Id = "priority";
						
                        foreach (var i in priorityIssueGroup)
                        {
                            priorityBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });
                        }

                        if (priorityBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", priorityBreak));

                        break;
                    case "severity":
                        // Same pattern as the type pie, applied to the Severity attribute.
                        var severityIssueGroup = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Severity, t.Project, t)).GroupBy(t => t.Severity).Select(g => new { Label = g.Key, Count = g.Count() });

                        var severityBreak = new BreakdownModel();
                        severityBreak.Title = GetResource(ResourceKeys.Severity, Resourcing.Resources);
						severityBreak.Id = "severity";
						
                        foreach (var i in severityIssueGroup)
                        {
                            severityBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });
                        }

                        if (severityBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", severityBreak));

                        break;
                    case "status":
                        // Same pattern as the type pie, applied to the Status attribute.
                        var statusIssueGroup = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Status, t.Project, t)).GroupBy(t => t.Status).Select(g => new { Label = g.Key, Count = g.Count() });

                        var statusBreak = new BreakdownModel();
                        statusBreak.Title = GetResource(ResourceKeys.Status, Resourcing.Resources);
						statusBreak.Id = "status";
						
                        foreach (var i in statusIssueGroup)
                        {
                            statusBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });
                        }
                        
                        if (statusBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", statusBreak));

                        break;
                    case "resolution":
                        // Same pattern as the type pie, applied to the Resolution attribute.
                        var resolutionIssueGroup = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Resolution, t.Project, t)).GroupBy(t => t.Resolution).Select(g => new { Label = g.Key, Count = g.Count() });

                        var resolutionBreak = new BreakdownModel();
                        resolutionBreak.Title = GetResource(ResourceKeys.Resolution, Resourcing.Resources);
						resolutionBreak.Id = "resolution";

						foreach (var i in resolutionIssueGroup)
                        {
                            resolutionBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });
                        }
                        
                        if (resolutionBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", resolutionBreak));

                        break;
                    case "component":
                        // Issues are flattened into their components before grouping by component
                        // name. An issue with components A and B therefore adds one to each, so
                        // the slice totals can exceed the issue count.
                        var componentIssueGroup = items.Where(i => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.ComponentAssigned, i.Project, i)).SelectMany(i=> i.Components).GroupBy(i => i.Entity.Name).Select(g => new { Label = g.Key, Count = g.Count() });
                        // This count runs over every item in the list, without the component
                        // visibility check used on the line above.
                        var emptyComponentIssuesCount = items.Count(r => r.Components.Count == 0);
                        var componentBreak = new BreakdownModel();
                        componentBreak.Title = GetResource(ResourceKeys.Component, Resourcing.Resources);
						componentBreak.Id = "component";
						
                        foreach (var i in componentIssueGroup)
                        {
                            componentBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });
                        }
                        // The None slice is always appended, even when its count is zero, so the
                        // Items.Count check below is always true and this pie is always added.
                        componentBreak.Items.Add(new BreakdownItemModel() { Label = GetResource(ResourceKeys.None, Resourcing.Resources), Count = emptyComponentIssuesCount });
                        if (componentBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", componentBreak));

                        break;
                    case "resource":
                        // Issues are flattened into their assigned resources and grouped by full
                        // name. An issue with two resources is counted once under each name.
                        var resourceIssueGroup = items.Where(i => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Resource, i.Project, i)).SelectMany(i => i.Resources).GroupBy(i => i.Fullname).Select(g => new { Label = g.Key, Count = g.Count() });
                        // Issues with no resources are counted over the whole list, without the
                        // resource visibility check.
                        var emptyResourceIssuesCount = items.Count(r => r.Resources.Count == 0);
                        var resourceBreak = new BreakdownModel();
                        resourceBreak.Title = GetResource(ResourceKeys.Resource, Resourcing.Resources);
						resourceBreak.Id = "resource";
						
                        foreach (var i in resourceIssueGroup)
                        {
                            resourceBreak.Items.Add(new BreakdownItemModel() { Label = i.Label, Count = i.Count });
                        }
                        // The unassigned slice is always appended, even with a zero count, so this
                        // pie is always added.
                        resourceBreak.Items.Add(new BreakdownItemModel() { Label = GetResource(ResourceKeys.ResourceUnassigned, Resourcing.Resources), Count = emptyResourceIssuesCount });
                        if (resourceBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", resourceBreak));

                        break;
                    case "version":
                        // Issues are grouped by FixedInVersion text. Issues with no version fall
                        // into one group, which is relabelled below.
                        var versionIssueGroup = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.FixedInVersion, t.Project, t)).GroupBy(t => t.FixedInVersion).Select(g => new { Label = g.Key, Count = g.Count() });

                        var versionBreak = new BreakdownModel();
                        versionBreak.Title = GetResource(ResourceKeys.Version, Resourcing.Resources);
						versionBreak.Id = "version";

						foreach (var i in versionIssueGroup)
                        {
                            // A group whose label fails HasValue is shown under the unscheduled
                            // resource text instead of a blank slice name.
                            versionBreak.Items.Add(new BreakdownItemModel() { Label = i.Label.HasValue() ? i.Label : GetResource(ResourceKeys.VersionUnscheduled, Resourcing.Resources), Count = i.Count });
                        }

                        if (versionBreak.Items.Count > 0)
                            wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Pie.cshtml", versionBreak));

                        break;
                    case "total-points":
                        var totalPointsProgressModel = new ProgressModel();
                        totalPointsProgressModel.Title = GetResource(ResourceKeys.TotalPoints, Resourcing.Resources);
                        // Sums Points only over issues whose points the user may see. The widget
                        // is added even when the sum is zero.
                        totalPointsProgressModel.Open = items.Where(i => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Points, i.Project, i)).Sum(i => i.Points);
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Open.cshtml", totalPointsProgressModel));

                        break;
                    case "open":
                        var progressModel = new ProgressModel();
                        // Counts every non-closed item, with no attribute permission check and no
                        // title set.
                        progressModel.Open = items.Count(i => !i.IsClosed);
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Open.cshtml", progressModel));
                        
                        break;
                    case "open-today":
                        var opentodayProgressModel = new ProgressModel();
                        opentodayProgressModel.Title = GetResource(ResourceKeys.OpenedToday, Resourcing.Resources);
                        // DateTime.Today is midnight on the server's local clock, so "today" means
                        // from that midnight onward, compared against Created as stored.
                        opentodayProgressModel.Open = items.Where(i => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Created, i.Project, i)).Count(i => (i.Created >= DateTime.Today));
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Open.cshtml", opentodayProgressModel));
                        
						break;
                    case "closed":
                        var closedProgressModel = new ProgressModel();

                        // The set of statuses treated as closed, used to decide whether the passed
                        // items already contain closed issues.
                        var closedStatuses = MetaManager.StatusGetClosed();

                        // The passed items already include closed issues when the filter includes
                        // closed items or when a selected status is a closed one. Find returns the
                        // element type's default when nothing matches, which this test compares
                        // against 0. In that case the closed count comes straight from items, with
                        // no extra query.
                        if (filter.IncludeClosed || filter.GetStatuses().Find(s =>closedStatuses.Contains(s)) != 0)
						{
							closedProgressModel.Closed = items.Count(i => i.IsClosed);
						}
						else
						{
							// Otherwise the filter is copied so the caller's filter stays
							// unchanged. The copy is widened to include closed items with the
							// status restriction cleared, then issues are fetched again to count
							// the closed ones.
							var onlyClosedFilter = new IssuesFilter(filter);
							onlyClosedFilter.IncludeClosed = true;
							onlyClosedFilter.Statuses = string.Empty;
							// The re-query passes the closed status list and converts results as
							// of the filter's AsOf date, so the counts match the point in time
							// being viewed.
							var onlyClosedItems = IssueManager.Convert(GeminiContext.Issues.GetFiltered(ItemFilterManager.TransformFilter(onlyClosedFilter), Cache.CustomFields.GetAll(), MetaManager.StatusGetClosed()), true, ParseDateString.GetDateForString(filter.AsOf));

							closedProgressModel.Closed = onlyClosedItems.Count(i => i.IsClosed);
						}
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Closed.cshtml", closedProgressModel));

						break;
                    case "closed-today":
                        var closedTodayProgressModel = new ProgressModel();
                        closedTodayProgressModel.Title = GetResource(ResourceKeys.ClosedToday, Resourcing.Resources);

                        var closedTodayStatuses = MetaManager.StatusGetClosed();

                        // Same decision as the closed widget, made with its own fetch of the
                        // closed statuses.
                        if (filter.IncludeClosed || filter.GetStatuses().Find(s => closedTodayStatuses.Contains(s)) != 0)
						{
							// An issue counts only if the user may see its closed date, it is
							// closed, and it closed on or after local midnight.
							closedTodayProgressModel.Closed = items.Where(i => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.ClosedDate, i.Project, i)).Count(i => (i.IsClosed && i.ClosedDate >= DateTime.Today));
						}
						else
						{
							var onlyClosedTodayFilter = new IssuesFilter(filter);
							onlyClosedTodayFilter.IncludeClosed = true;
							onlyClosedTodayFilter.Statuses = string.Empty;
                            // The re-query is also narrowed to items closed today. The in-memory
                            // date test below still applies to what comes back.
                            onlyClosedTodayFilter.InitialClosedDate = "today";
                            var onlyClosedTodayItems = IssueManager.Convert(GeminiContext.Issues.GetFiltered(ItemFilterManager.TransformFilter(onlyClosedTodayFilter), Cache.CustomFields.GetAll(), MetaManager.StatusGetClosed()), true, ParseDateString.GetDateForString(filter.AsOf));

							closedTodayProgressModel.Closed = onlyClosedTodayItems.Where(i => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.ClosedDate, i.Project, i)).Count(i => (i.IsClosed && i.ClosedDate >= DateTime.Today));
						}

						wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Closed.cshtml", closedTodayProgressModel));
                        
						break;
                    case "progress":
                        var progressProgressmodel = new ProgressModel();

                        var progressTodayStatuses = MetaManager.StatusGetClosed();

                        // Uses the same rule as the closed widget to decide whether items already
                        // contain the closed issues.
                        if (filter.IncludeClosed || filter.GetStatuses().Find(s => progressTodayStatuses.Contains(s)) != 0)
						{
							progressProgressmodel.Closed = items.Count(i => i.IsClosed);
							// Open is whatever remains of the list after the closed ones, so Open
							// plus Closed equals items.Count.
							progressProgressmodel.Open = items.Count - progressProgressmodel.Closed;
						}
						else
						{
							// When closed issues were filtered out, both Open and Closed come from
							// the widened re-query. Open is then computed from that set, not from
							// the items passed in.
							var onlyClosedTodayFilter = new IssuesFilter(filter);
							onlyClosedTodayFilter.IncludeClosed = true;
							onlyClosedTodayFilter.Statuses = string.Empty;
							var onlyClosedTodayItems = IssueManager.Convert(GeminiContext.Issues.GetFiltered(ItemFilterManager.TransformFilter(onlyClosedTodayFilter), Cache.CustomFields.GetAll(), MetaManager.StatusGetClosed()), true, ParseDateString.GetDateForString(filter.AsOf));

                            progressProgressmodel.Closed = onlyClosedTodayItems.Count(i => i.IsClosed);
							progressProgressmodel.Open = onlyClosedTodayItems.Count - progressProgressmodel.Closed;
						}

						// The integer division already truncates before Math.Floor runs, so 1
						// closed of 3 gives 100 / 3 = 33. The Total > 0 guard prevents dividing by
						// zero when no issues exist.
						progressProgressmodel.Progress = progressProgressmodel.Total > 0 ? Convert.ToInt32(Math.Floor((double)((progressProgressmodel.Closed * 100) / progressProgressmodel.Total))) : 0;
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Progress.cshtml", progressProgressmodel));
                            
						break;
                    case "tracked-progress":
                        // Estimates and logged time are turned into whole minutes, and a
                        // PercentComplete of 0 is treated as 100 so the division below never uses
                        // zero. Only issues whose estimate the user may see take part.
                        var trackedProgressBase = items.Where(t => PermissionsManager.CanSeeAttribute(ItemAction.List, ItemAttributeVisibility.Estimate, t.Project, t)).Select(t => new { estimate = (t.EstimatedHours * 60) + t.EstimatedMinutes, logged = (t.LoggedHours * 60) + t.LoggedMinutes, percentage = t.PercentComplete == 0 ? 100 : t.PercentComplete });

                        var total = 0;
                        var logged = 0;

                        foreach (var day in trackedProgressBase)
                        {
                            // Each issue adds the larger of its estimate and the full effort
                            // projected from its logged time and percent done. For estimate 120,
                            // logged 90 and 50% done, the projection is 90 * 100 / 50 = 180, so
                            // the total grows by 180.
                            total += Math.Max(day.estimate, (day.logged * 100) / day.percentage);
							// With logged time, the logged minutes count as is; without it, the
							// estimated share done counts instead. For example, estimate 120 with
							// 0% (treated as 100) adds 120 to both logged and total.
							logged += day.logged > 0 ? day.logged : (day.estimate * day.percentage) / 100;
						}

                        var trackedProgressModel = new ProgressModel();
                        trackedProgressModel.Title = "Tracked Progress";
                        // Integer percentage of projected effort already spent. A total of 180
                        // with 90 logged gives 90 * 100 / 180 = 50, and a zero total gives 0.
                        trackedProgressModel.Progress = total > 0 ? Convert.ToInt32(Math.Floor((double)((logged * 100) / total))) : 0;
                        
						wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Progress.cshtml", trackedProgressModel));
                        
						break;
                    case "total":
                        var totalProgressModel = new ProgressModel();
                        // Counts all items with no permission check. Open is the remainder, so the
                        // two parts always add up to the list size.
                        totalProgressModel.Closed = items.Count(i => i.IsClosed);
                        totalProgressModel.Open = items.Count - totalProgressModel.Closed;
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Total.cshtml", totalProgressModel));

                        break;
                    case "releasedate":                       
						// The first key that needs the count-based burndown builds it from the
						// filter. Later keys in this loop reuse the same instance.
						if (model == null)
                        {
                            model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        // Copies the release start and end dates and the estimated end date from
                        // the burndown model into an intermediate dates model.
                        var dates = new DatesModel();
                        dates.StartDate = model.ReleaseStartDate;
                        dates.EndDate = model.ReleaseEndDate;
                        dates.EstimatedDate = model.EstimatedEndDate;

                        // The intermediate dates model is passed on with a label and the date this
                        // widget features, here the estimated end date under the completion-date
                        // label.
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Dates.cshtml", new DatesModel(dates, GetResource(ResourceKeys.CompletionDate, Resourcing.Resources), model.EstimatedEndDate)));
                        break;
                    case "startdate":
                        if (model == null)
                        {
                            model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        var sd = new DatesModel();
                        sd.StartDate = model.ReleaseStartDate;
                        sd.EndDate = model.ReleaseEndDate;
                        sd.EstimatedDate = model.EstimatedEndDate;

                        // Same dates as the release-date widget, but featuring the release start
                        // date under the start-date label.
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Dates.cshtml", new DatesModel(sd, GetResource(ResourceKeys.StartDate, Resourcing.Resources), model.ReleaseStartDate)));
                
						break;
                    case "enddate":
                        if (model == null)
                        {
                            model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        var ed = new DatesModel();
                        ed.StartDate = model.ReleaseStartDate;
                        ed.EndDate = model.ReleaseEndDate;
                        ed.EstimatedDate = model.EstimatedEndDate;

                        // Same dates again, featuring the release end date under the end-date
                        // label.
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Dates.cshtml", new DatesModel(ed, GetResource(ResourceKeys.EndDate, Resourcing.Resources), model.ReleaseEndDate)));

                        break;
                    case "estimated":
                        if (model == null)
                        {
							model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        var est = new TimesModel();
                        // Effort figures come from the burndown model rather than the items passed
                        // in, so they follow the burndown's own computation of the filter.
                        est.Time = model.Estimated;
                        est.Label = GetResource(ResourceKeys.MetricEstimatedEffort, Resourcing.Resources);

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Times.cshtml", est));

                        break;
                    case "logged":
                        if (model == null)
                        {
							model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        var log = new TimesModel();
                        // Logged time is read from the same shared count-based burndown model.
                        log.Time = model.Logged;
                        log.Label = GetResource(ResourceKeys.Logged, Resourcing.Resources);

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Times.cshtml", log)); 

                        break;
                    case "remaining":
                        if (model == null)
                        {
							model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        var rem = new TimesModel();
                        // Remaining time is read from the same shared count-based burndown model.
                        rem.Time = model.Remain;
                        rem.Label = GetResource(ResourceKeys.MetricTimeRemaining, Resourcing.Resources);

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Times.cshtml", rem)); 

                        break;
                    case "burndown-items":
                        if (model == null)
                        {
							model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        // The whole count-based burndown model becomes the view model for the
                        // chart.
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Burndown.cshtml", model));

                        break;
                    case "burndown-hours":          
						// The hours-based model is built on first use and shared with the burnup
						// and velocity hours keys below.
						if (velocityModel == null)
                        {
							velocityModel = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Hours, IssueManager);
                        }

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Burndown.cshtml", velocityModel));
                        
						break;
                    case "burndown-points":                        
						// The points-based model is built on first use and shared with the burnup
						// and velocity points keys.
						if (velocityItemsModel == null)
                        {
							velocityItemsModel = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Points, IssueManager);
                        }

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Burndown.cshtml", velocityItemsModel));

                        break;
                    case "burnup-items":                       
						if (model == null)
                        {
							model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        // Burnup charts reuse the same cached model as the matching burndown key;
                        // only the partial view differs.
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Burnup.cshtml", model));
                        
						break;
                    case "burnup-hours":                        
						if (velocityModel == null)
                        {
							velocityModel = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Hours, IssueManager);
                        }

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Burnup.cshtml", velocityModel));
                        
						break;
                    case "burnup-points":                       
						if (velocityItemsModel == null)
                        {
							velocityItemsModel = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Points, IssueManager);
                        }

						wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Burnup.cshtml", velocityItemsModel));
                        
						break;
                    case "velocity-items":                        
						if (model == null)
                        {
							model = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Count, IssueManager);
                        }

                        // Velocity charts also reuse the matching cached model and differ only in
                        // the partial view they render.
                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Velocity.cshtml", model));
                        
						break;
                    case "velocity-hours":                        
						if (velocityModel == null)
                        {
							velocityModel = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Hours, IssueManager);
                        }

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Velocity.cshtml", velocityModel));
                        
						break;
                    case "velocity-points":        
						if (velocityItemsModel == null)
                        {
							velocityItemsModel = this.VersionManager.GetBurndownModel(filter, 1, CountTypes.Points, IssueManager);
                        }

                        wmm.Widgets.Add(new WorkspaceMetricsModel.Widget("~/Views/Workspace/Metrics/_Velocity.cshtml", velocityItemsModel));

						break;
                    // Keys without a matching case add no widget and raise no error.
                    default:
                        break;
                }
            }

            return wmm;
        }
    }
}
