/*
 * Serves the report screen's Ajax requests. Get takes the bound ReportOptions, narrows its project
 * ids to the ones the user may see in the report area, fills in per-report defaults for dates and
 * sub-options, and then routes by report type through a family dispatcher to one builder. Most
 * builders create a ReportManager, turn the project ids into ProjectDto instances, run one report
 * query, wrap the rows in a ReportResultModel and render a partial view to an HTML string.
 * JsonResponse packs that HTML with the current card and the time-type and resource filter lists,
 * which Get stores in two fields before routing, so every builder is reached through Get.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Caching;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Apps;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.SessionState;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// A read-only session lets ASP.NET run requests from the same session concurrently. Output
    /// caching is turned off, so each report is rebuilt per request. Request validation is
    /// disabled, so bound fields may contain markup.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly), OutputCache(Duration = 0, Location = System.Web.UI.OutputCacheLocation.None, NoStore = false), ValidateInput(false)]
    public class AjaxReportsController : BaseAjaxController
    {
        DateTime _defaultActivityDate = DateTime.Now.AddMonths(-3);

        /// <summary>
        /// Time-type filter options for the selected projects. Get fills this before any builder
        /// runs and JsonResponse returns it to the client with every report.
        /// </summary>
        IEnumerable<SelectListItem> _timeTypes;

        /// <summary>
        /// Resource filter options, filled by Get and returned by JsonResponse in the same way as
        /// _timeTypes.
        /// </summary>
        IEnumerable<SelectListItem> _resources;

        [GeminiPageType(ProjectTemplatePageType.Report)]
        public ActionResult Get(ReportOptions form) {

            // A project id of 0 in the request means all projects. It is expanded to every active
            // project whose report area the user can see, so later code only ever sees real ids.
            if (form.ProjectId.Contains(0)) {

                form.ProjectId = ProjectManager.GetAll().Where(p => p.Entity.Active && PermissionsManager.CanSeeArea(AreaVisibility.Report, p)).Select(p => p.Entity.Id).ToArray();

                // The expansion can be empty when the user has no visible active project. In that
                // case the request ends here and no report is built.
                if (form.ProjectId == null || form.ProjectId.Length == 0) {
                    return GoAway();
                }
            }
            else {

                // Explicitly requested ids are kept only if the user can see that project's report
                // area. Unlike the 0 branch, this set does not test Active, so a listed inactive
                // project still passes. A HashSet keeps the per-id lookup constant-time.
                var visibleProjectIds = new HashSet<int>(ProjectManager.GetAll().Where(p => PermissionsManager.CanSeeArea(AreaVisibility.Report, p)).Select(p => p.Entity.Id));

                // Filtering keeps the request's order and any repeats. For example, a request of
                // [5, 9, 5] where only 5 is visible becomes [5, 5].
                form.ProjectId = form.ProjectId.Where(id => visibleProjectIds.Contains(id)).ToArray();

                // Every requested id was filtered out, so no report is produced.
                if (form.ProjectId.Length == 0) {
                    return GoAway();
                }
            }

            // This manager is built from the controller's Cache, while each builder below builds
            // its own manager from GeminiApp.Cache().
            var reportManager = new Infrastructure.Managers.ReportManager(Cache, UserContext, GeminiContext);

            // Both filter lists are derived from the already-narrowed project ids, so they only
            // offer values from projects the user can see.
            _timeTypes = reportManager.GetTimeFilter(form.TimeTypeId, form.ProjectId);
            _resources = reportManager.GetReourceFilter(form.ResourceId, form.ProjectId);

            // A second visibility check runs at controller level after the filters are built. If
            // it fails, the filters are discarded along with the request.
            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            // A reversed range is repaired by moving the start to 14 days before the end. For
            // example, start 20 Mar and end 10 Mar becomes start 24 Feb and end 10 Mar. Report
            // types that clear or default the dates below then override this.
            if (form.StartDate.HasValue && form.EndDate.HasValue && form.EndDate.Value < form.StartDate.Value) {

                form.StartDate = form.EndDate.Value.AddDays(-14);
            }

            // Each branch normalises the options for its family so that the options JsonResponse
            // stores on the card hold only the fields that family uses, and the others are
            // cleared.
            switch ((ReportsModel.ReportTypes)form.Reports) {

                // Activity reports run from a single start date. With no start date, it is the
                // first day of the current week. The end date and the other families' options are
                // cleared.
                case ReportsModel.ReportTypes.ActivityByComponent: case ReportsModel.ReportTypes.ActivityByType:
                case ReportsModel.ReportTypes.ActivityByPriority: case ReportsModel.ReportTypes.ActivityByResource:
                case ReportsModel.ReportTypes.ActivityBySeverity: case ReportsModel.ReportTypes.ActivityByVersion:
                    form.StartDate = form.StartDate.HasValue ? form.StartDate : DateTimeExt.FirstDayOfWeek(DateTime.Now);
                    form.EndDate = null;
                    form.SubChart = null;
                    form.ProjectSummaryChart = null;
                    return GetActivityReport(form);

                // Summary reports take no dates, so both dates and every sub-option are cleared.
                case ReportsModel.ReportTypes.SummaryByComponent: case ReportsModel.ReportTypes.SummaryByType:
                case ReportsModel.ReportTypes.SummaryByVersion:
                    form.StartDate = null;
                    form.EndDate = null;
                    form.SubChart = null;
                    form.ProjectSummaryChart = null;
                    return GetSummaryReport(form);

                // Resource allocation defaults to the last seven days ending now. Its sub-chart
                // defaults to "items", which is the value GetResourceAllocationReport tests for.
                case ReportsModel.ReportTypes.ResourceAllocation:
                    form.StartDate = form.StartDate.HasValue ? form.StartDate : DateTime.Now.AddDays(-7);
                    form.EndDate = form.EndDate.HasValue ? form.EndDate : DateTime.Now;
                    form.SubChart = string.IsNullOrEmpty(form.SubChart) ? "items" : form.SubChart;
                    form.ProjectSummaryChart = null;
                    return GetResourceAllocationReport(form);

                // All project-summary variants share one normalisation. Dates are cleared, and the
                // chart flag defaults to true but keeps an explicit false from the client.
                case ReportsModel.ReportTypes.ProjectSummary: case ReportsModel.ReportTypes.ProjectSummaryComponent:
                case ReportsModel.ReportTypes.ProjectSummaryVersion: case ReportsModel.ReportTypes.ProjectSummaryResource:
                case ReportsModel.ReportTypes.ProjectSummaryType:case ReportsModel.ReportTypes.ProjectSummaryPriority:
                case ReportsModel.ReportTypes.ProjectSummarySeverity: case ReportsModel.ReportTypes.ProjectSummaryStatus:
                case ReportsModel.ReportTypes.ProjectSummaryResolution:
                    form.EndDate = null;
                    form.StartDate = null;
                    form.SubChart = null;
                    form.ProjectSummaryChart = form.ProjectSummaryChart ?? true;
                    return GetProjectSummaryReport(form);

                // Group-by reports need a filter id and a field id. A missing filter becomes 0 and
                // a missing field becomes the Component attribute's numeric value as a string,
                // which GetGroupByReport converts back to an int.
                case ReportsModel.ReportTypes.GroupBy:
                    form.StartDate = null;
                    form.EndDate = null;
                    form.SubChart = null;
                    form.ProjectSummaryChart = null;
                    form.FilterId =form.FilterId ?? 0;
                    form.FieldId = string.IsNullOrEmpty(form.FieldId) ? ((int)ItemAttributeVisibility.Component).ToString() : form.FieldId; 
                    return GetGroupByReport(form);

                // Time reports default to a seven-day window. The start is the first day of the
                // current week, and the end is six days after the start. Because this runs after
                // the reversal repair above, start 20 Mar with end 10 Mar arrives here as 24 Feb
                // to 10 Mar.
                case ReportsModel.ReportTypes.TimeReport: case ReportsModel.ReportTypes.TimeReportProject:
                case ReportsModel.ReportTypes.TimeReportUser:
                    form.StartDate = form.StartDate.HasValue ? form.StartDate.Value : DateTimeExt.FirstDayOfWeek(DateTime.Today);
                    form.EndDate = form.EndDate.HasValue ? form.EndDate.Value : form.StartDate.Value.AddDays(6);
                    return GetTimeReport(form);

                // An unrecognised report number returns plain text, not the JSON envelope the
                // other branches produce.
                default:
                    return Content("Not Found");
            }
        }

        /// <summary>
        /// Builds the time report and picks one of three partial views by options.GroupBy. 1
        /// renders by resource, 2 renders by issue, and any other value renders by time type with a
        /// lookup of time-type labels.
        /// </summary>
        ActionResult GetTimeReport(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            // Starts empty, so a report number other than the two handled below renders the view
            // with no rows.
            IEnumerable<TimeReportModel> results = new List<TimeReportModel>();

            switch (options.Reports) {
                case 51: results = manager.GetTimeReport(options); break;
                // For this report number, the resource filter from the request is replaced by the
                // current user's id alone. The report therefore shows only that user's time,
                // whatever resources were selected.
                case 53:

                options.ResourceId = new int[] { CurrentUser.Entity.Id };

                results = manager.GetTimeReport(options); break;
            }

            // The model carries the dates that Get already defaulted, so the view shows the same
            // range that was queried.
            var model = new ReportResultModel() {

                StartDate = options.StartDate,
                EndDate = options.EndDate,
                Results = results
            };

            // The grouped views return immediately and do not need the time-type dictionary built
            // below.
            if (options.GroupBy == 1) {
                return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_TimeResourceReport.cshtml", model)));
            }
            else if(options.GroupBy == 2) {
                return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_TimeIssueReport.cshtml", model)));
            }

            // The dictionary maps each time-type id to its label so the view can label rows by id.
            model.Dictionary = new Dictionary<int, string>();

            foreach (var timetype in new Infrastructure.Managers.MetaManager(manager).TimeTypeGetAll()) {

                model.Dictionary.Add(timetype.Id, timetype.Label);
            }

            // Id 0 is labelled Unassigned for time entries without a time type. Dictionary.Add
            // throws on a key that already exists, so this requires that no time type uses id 0.
            model.Dictionary.Add(0, GetResource(ResourceKeys.Unassigned));

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_TimeTypeReport.cshtml", model)));
        }

        /// <summary>
        /// Runs the group-by query and names the client-side filter that matches the grouped field,
        /// so the rendered rows can link to a filtered item list.
        /// </summary>
        ActionResult GetGroupByReport(ReportOptions form) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var results = manager.GroupByReport(form);

            // The project ids travel with the model so the view can scope those filter links to
            // the same projects.
            var model = new ReportResultModel() { Results = results, Title = manager.GetGroupByTitle(form), ProjectIds = form.ProjectId };

            // FieldId holds an ItemAttributeVisibility value as a string. The matching FilterName
            // is the key the view uses for that attribute's filter.
            switch (form.FieldId.ToInt()) {

                case (int)ItemAttributeVisibility.Component: model.FilterName = "components"; break;
                case (int)ItemAttributeVisibility.FixedInVersion: model.FilterName = "versions"; break;
                case (int)ItemAttributeVisibility.AffectedInVersion: model.FilterName = "affectedversions"; break;
                case (int)ItemAttributeVisibility.Type: model.FilterName = "types"; break;
                case (int)ItemAttributeVisibility.Priority: model.FilterName = "priorities"; break;
                case (int)ItemAttributeVisibility.Severity: model.FilterName = "severities"; break;
                case (int)ItemAttributeVisibility.Status: model.FilterName = "statuses"; break;
                case (int)ItemAttributeVisibility.Resolution: model.FilterName = "resolutions"; break;
                case (int)ItemAttributeVisibility.AssignedTo: model.FilterName = "resources"; break;
                // Created-by, modified-by and any other field leave FilterName unset, so the view
                // gets no filter key for them.
                case (int)ItemAttributeVisibility.CreatedBy: break;
                case (int)ItemAttributeVisibility.ModifiedBy: break;
                default: break;
            }

            return Json(JsonResponse(form, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_GroupByReport.cshtml", model)));
        }

        /// <summary>
        /// Dispatches project-summary requests. Get sends only the nine project-summary types here,
        /// so the null default is not reached through Get.
        /// </summary>
        ActionResult GetProjectSummaryReport(ReportOptions options) {

            // The report-area check is repeated here, so this dispatcher refuses on its own even
            // though Get already checked.
            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            switch ((ReportsModel.ReportTypes)options.Reports) {

                case ReportsModel.ReportTypes.ProjectSummary:                 
                    return GetProjectSummaryReportMaster(options);
                case ReportsModel.ReportTypes.ProjectSummaryComponent:
                    return GetProjectSummaryByComponent(options);
                case ReportsModel.ReportTypes.ProjectSummaryVersion:
                    return GetProjectSummaryByVersion(options);
                case ReportsModel.ReportTypes.ProjectSummaryResource:
                    return GetProjectsummaryByResource(options);
                case ReportsModel.ReportTypes.ProjectSummaryType:
                    return GetProjectsummaryByType(options);
                case ReportsModel.ReportTypes.ProjectSummaryPriority:
                    return GetProjectsummaryByPriority(options);
                case ReportsModel.ReportTypes.ProjectSummarySeverity:
                    return GetProjectsummaryBySeverity(options);
                case ReportsModel.ReportTypes.ProjectSummaryStatus:
                    return GetProjectsummaryByStatus(options);
                case ReportsModel.ReportTypes.ProjectSummaryResolution:
                    return GetProjectsummaryByResolution(options);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The master summary renders its view with CurrentProject as the model and runs no report
        /// query. The per-attribute breakdowns are fetched by separate requests through the methods
        /// below.
        /// </summary>
        ActionResult GetProjectSummaryReportMaster(ReportOptions options) {

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryReport.cshtml", CurrentProject)));
        }

        /// <summary>
        /// Each breakdown method follows the same steps. It resolves the project ids to ProjectDto
        /// instances, runs one per-attribute summary query, tags every row with the client filter
        /// key for that attribute, and renders the shared _ProjectSummaryItem view titled with that
        /// attribute's resource string.
        /// </summary>
        ActionResult GetProjectsummaryByResolution(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            // The list is pre-sized to the number of ids, and the DTOs are added in the same order
            // as options.ProjectId.
            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByResolution(projects);

            // The filter key is set on every row so the view can link each count to an item list
            // filtered by that resolution.
            foreach (var item in results) {
                item.FilterName = "resolutions";
            }

            // Flag carries the chart option, and a null becomes false. The resolution breakdown
            // alone sets IncludeClosed, because resolutions usually describe closed items.
            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Resolution), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId, IncludeClosed = true };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Same steps as the resolution breakdown, with the status query and the "statuses" filter
        /// key. IncludeClosed is left at its default.
        /// </summary>
        ActionResult GetProjectsummaryByStatus(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByStatus(projects);

            foreach (var item in results) {
                item.FilterName = "statuses";
            }

            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Status), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Severity breakdown. It follows the shared steps with the "severities" key.
        /// </summary>
        ActionResult GetProjectsummaryBySeverity(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryBySeverity(projects);

            foreach (var item in results) {
                item.FilterName = "severities";
            }

            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Severity), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Priority breakdown. It follows the shared steps with the "priorities" key.
        /// </summary>
        ActionResult GetProjectsummaryByPriority(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByPriority(projects);

            foreach (var item in results) {
                item.FilterName = "priorities";
            }

            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Priority), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Type breakdown. It follows the shared steps with the "types" key.
        /// </summary>
        ActionResult GetProjectsummaryByType(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByType(projects);

            foreach (var item in results) {
                item.FilterName = "types";
            }

            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Type), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Resource breakdown. It follows the shared steps with the "resources" key.
        /// </summary>
        ActionResult GetProjectsummaryByResource(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByResource(projects);

            foreach (var item in results) {
                item.FilterName = "resources";
            }
            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Resources), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Component breakdown. It follows the shared steps with the "components" key.
        /// </summary>
        ActionResult GetProjectSummaryByComponent(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByComponent(projects);

            foreach (var item in results) {
                item.FilterName = "components";
            }

            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Components), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Fixed-in version breakdown. It follows the shared steps with the "versions" key.
        /// </summary>
        ActionResult GetProjectSummaryByVersion(ReportOptions options) {

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetProjectSummaryByVersion(projects);

            foreach (var item in results) {
                item.FilterName = "versions";
            }

            var model = new ReportResultModel() { Results = results, Title = GetResource(ResourceKeys.Versions), Flag = options.ProjectSummaryChart.GetValueOrDefault(), ProjectIds = options.ProjectId };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ProjectSummaryItem.cshtml", model)));
        }

        /// <summary>
        /// Builds the resource allocation report for the chosen date range, either by item count or
        /// by hours depending on SubChart.
        /// </summary>
        ActionResult GetResourceAllocationReport(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            // These defaults match the ones in Get, so the method still gets a seven-day range if
            // it is reached with null dates.
            options.StartDate = options.StartDate ?? DateTime.Now.AddDays(-7);

            options.EndDate = options.EndDate ?? DateTime.Now;

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            // Flag tells the shared _ResourceReport view which kind of data it received. It stays
            // false for the item query and becomes true for the hours query.
            bool flag = false;

            IList<ResourceAllocationModel> results;

            // Only the exact string "items" selects the item query. Any other non-empty value,
            // including a differently cased "Items", takes the hours branch.
            if (options.SubChart == "items") {

                results = manager.GetResourceItemAllocationReport(projects, options.StartDate.Value, options.EndDate.Value);
            }
            else {

                results = manager.GetResourceHourAllocationReport(projects, options.StartDate.Value, options.EndDate.Value);
                flag = true;
            }

            var model = new ReportResultModel() { StartDate = options.StartDate, EndDate = options.EndDate, Results = results, Flag = flag };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ResourceReport.cshtml", model)));
        }

        /// <summary>
        /// Dispatches the three summary report types. Get sends only these, so the null default is
        /// not reached through Get.
        /// </summary>
        ActionResult GetSummaryReport(ReportOptions form) {

            switch ((ReportsModel.ReportTypes)form.Reports) {

                case ReportsModel.ReportTypes.SummaryByComponent:
                    return SummaryByComponent(form);
                case ReportsModel.ReportTypes.SummaryByType:
                    return SummaryByType(form);
                case ReportsModel.ReportTypes.SummaryByVersion:
                    return SummaryByVersion(form); 
                default:return null;
            }
        }

        /// <summary>
        /// Each summary builder runs one summary query over the resolved projects. It passes the
        /// closed status ids to the view as a comma-separated string, for example "3,7" for two
        /// closed statuses, and names the filter key for the grouped attribute. All three render
        /// _SummaryReport.
        /// </summary>
        ActionResult SummaryByComponent(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetComponentSummaryReport(projects);

            var model = new ReportResultModel() { StartDate = null, Results = results, ProjectIds = options.ProjectId };

            // Closed statuses are looked up at request time, so the view's open and closed split
            // follows the current status configuration.
            model.FilterByClosedStatuses = string.Join(",", MetaManager.StatusGetClosed());

            model.FilterName = "components";

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_SummaryReport.cshtml", model)));
        }

        /// <summary>
        /// Type summary. It follows the same steps as the component summary with the type query and
        /// the "types" key.
        /// </summary>
        ActionResult SummaryByType(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetTypeSummaryReport(projects);

            var model = new ReportResultModel() { StartDate = null, Results = results, ProjectIds = options.ProjectId };

            model.FilterByClosedStatuses = String.Join(",", MetaManager.StatusGetClosed());

            model.FilterName = "types";

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_SummaryReport.cshtml", model)));
        }

        /// <summary>
        /// Version summary. It follows the same steps as the component summary with the version
        /// query and the "versions" key.
        /// </summary>
        ActionResult SummaryByVersion(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));


            var results = manager.GetVersionSummaryReport(projects);

            var model = new ReportResultModel() { StartDate = null, Results = results, ProjectIds= options.ProjectId };

            model.FilterByClosedStatuses = String.Join(",", MetaManager.StatusGetClosed());

            model.FilterName = "versions";

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_SummaryReport.cshtml", model)));
        }

        /// <summary>
        /// Dispatches the six activity report types. It relies on Get having set StartDate, because
        /// .Value throws on a null start date.
        /// </summary>
        ActionResult GetActivityReport(ReportOptions options) {

            // The start is snapped to the first day of its week so every activity report begins on
            // a week boundary. For example, a mid-week date becomes that week's first day. The
            // snapped value is also what JsonResponse stores on the card.
            options.StartDate = options.StartDate.Value.FirstDayOfWeek();

            switch ((ReportsModel.ReportTypes)options.Reports) {

                case ReportsModel.ReportTypes.ActivityByComponent:
                    return ActivityByComponent(options);
                case ReportsModel.ReportTypes.ActivityByType:
                    return ActivityByType(options);
                case ReportsModel.ReportTypes.ActivityByPriority:
                    return ActivityByPriority(options);
                case ReportsModel.ReportTypes.ActivityByResource:
                    return ActivityByResource(options);
                case ReportsModel.ReportTypes.ActivityBySeverity:
                    return ActivityBySeverity(options);
                case ReportsModel.ReportTypes.ActivityByVersion:
                    return ActivityByVersion(options);
                // Plain text is returned here, in the same way as Get's default branch.
                default: return Content("Not Found");
            }
        }

        /// <summary>
        /// Each activity builder repeats the report-area check, resolves the projects, and runs one
        /// per-attribute activity query from the week-aligned start date. It renders the shared
        /// _ActivityReport view with that start date as the model's StartDate.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Report)]
        ActionResult ActivityByComponent(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            // The query receives the start date as GetActivityReport left it. The model then
            // applies FirstDayOfWeek to that same value, so the view and the query agree on the
            // first week.
            var results = manager.GetComponentActivityReport(projects, options.StartDate.Value);

            var model = new ReportResultModel() { StartDate = (options.StartDate.Value).FirstDayOfWeek(), Results = results };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ActivityReport.cshtml", model)));
        }

        /// <summary>
        /// Activity by type. It follows the same steps as the component version with the type
        /// activity query.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Report)]
        ActionResult ActivityByType(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetTypeActivityReport(projects, options.StartDate.Value);

            var model = new ReportResultModel() { StartDate = (options.StartDate.Value).FirstDayOfWeek(), Results = results };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ActivityReport.cshtml", model)));
        }

        /// <summary>
        /// Activity by priority. It follows the same steps with the priority activity query.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Report)]
        ActionResult ActivityByPriority(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetPriorityActivityReport(projects, options.StartDate.Value);

            var model = new ReportResultModel() { StartDate = (options.StartDate.Value).FirstDayOfWeek(), Results = results };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ActivityReport.cshtml", model)));
        }

        /// <summary>
        /// Activity by resource. It follows the same steps with the resource activity query.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Report)]
        ActionResult ActivityByResource(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetResourceActivityReport(projects, options.StartDate.Value);

            var model = new ReportResultModel() { StartDate = (options.StartDate.Value).FirstDayOfWeek(), Results = results };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ActivityReport.cshtml", model)));
        }

        /// <summary>
        /// Activity by severity. It follows the same steps with the severity activity query.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Report)]
        ActionResult ActivityBySeverity(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetSeverityActivityReport(projects, options.StartDate.Value);

            var model = new ReportResultModel() { StartDate = (options.StartDate.Value).FirstDayOfWeek(), Results = results };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ActivityReport.cshtml", model)));
        }

        /// <summary>
        /// Activity by version. It follows the same steps with the version activity query.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Report)]
        ActionResult ActivityByVersion(ReportOptions options) {

            if (!CanSeeProjectArea(AreaVisibility.Report)) {

                return GoAway();
            }

            var manager = new Infrastructure.Managers.ReportManager(GeminiApp.Cache(), UserContext, GeminiContext);

            var projectManager = new Gemini.Infrastructure.Managers.ProjectManager(manager);

            var projects = new List<ProjectDto>(options.ProjectId.Count());

            projects.AddRange(options.ProjectId.Select(id => projectManager.Get(id)));

            var results = manager.GetVersionActivityReport(projects, options.StartDate.Value);

            var model = new ReportResultModel() { StartDate = (options.StartDate.Value).FirstDayOfWeek(), Results = results };

            return Json(JsonResponse(options, BaseController.RenderPartialViewToString(this, "~/Views/Reports/_ActivityReport.cshtml", model)));
        }

        /// <summary>
        /// Wraps rendered report HTML into the JSON envelope the client expects. Unless the report
        /// is a project-summary breakdown, it also saves the options on the current card so the
        /// same report can be rebuilt from the card.
        /// </summary>
        JsonResponse JsonResponse(ReportOptions options, string html) {

            // The eight breakdown types skip the save. They are sub-requests of the master project
            // summary, and if they wrote to the card they would replace the master report's saved
            // options.
            switch ((ReportsModel.ReportTypes)options.Reports) {

                case ReportsModel.ReportTypes.ProjectSummaryComponent: case ReportsModel.ReportTypes.ProjectSummaryVersion:
                case ReportsModel.ReportTypes.ProjectSummaryResource: case ReportsModel.ReportTypes.ProjectSummaryType:
                case ReportsModel.ReportTypes.ProjectSummaryPriority: case ReportsModel.ReportTypes.ProjectSummarySeverity:
                case ReportsModel.ReportTypes.ProjectSummaryStatus: case ReportsModel.ReportTypes.ProjectSummaryResolution:
                    break;
                default:
                    // Options are stored as JSON under the Report page type's name. Each save
                    // replaces the card's previous report options.
                    CurrentCard.Options[ProjectTemplatePageType.Report.ToString()] = options.ToJson();
                    break;
            }

            // A card without a URL is pointed at the reports page for the current project, so it
            // can be reopened. An existing URL is kept.
            if (!CurrentCard.Url.HasValue()) {
                CurrentCard.Url = NavigationHelper.GetReportsPageUrl(CurrentProject);
            }

            // The filter lists come from the fields Get set for this request and are sent
            // alongside the HTML and card on every successful response.
            var result = new JsonResponse {
                Success = true,
                Result = new { Html = html, Card = CurrentCard, TimeTypes = _timeTypes, Resources = _resources }
            };

            return result;
        }
    }
}
