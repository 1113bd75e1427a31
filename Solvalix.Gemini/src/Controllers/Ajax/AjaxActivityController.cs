/*
 * Serves the AJAX endpoints behind the calendar, Gantt and activity timeline views. The three
 * calendar actions take window bounds as Unix seconds and a JSON options string, and return
 * CalendarItem lists. Each item id is the issue id with a one-letter prefix (S, D or G) in front.
 * DropSave reads that prefix back to decide which date a drag moves, while ResizeSave shifts only
 * the due date. Every calendar response passes through JsonResponse, which also writes the options
 * and calendar url onto the shared CurrentCard; Timeline likewise stores its range and filter on
 * CurrentCard before rendering a partial view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web.Mvc;
using Solvalix.Foundation.Commons.Core;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Models;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Controllers.Ajax
{
    /// <summary>
    /// Session is read-only, so these actions cannot write session values. Request validation is
    /// off, so the raw JSON in options and filterForm reaches the actions, and output caching is
    /// disabled.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    [ValidateInput(false)]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    public class AjaxActivityController : BaseAjaxController
    {
        public ActionResult StartDate(int start, int end, string options, string filterForm)
        {
            if (!CanSeeProjectArea(Gemini.Commons.Permissions.AreaVisibility.Calendar))
                return JsonNoPermissions();

            var calendarOptions = JsonConvert.DeserializeObject<CalendarOptions>(options);
            // start and end are seconds since 1970-01-01; for example 86400 becomes 1970-01-02
            // 00:00. No time-zone shift is applied, and the DateTime kind stays unspecified.
            var startDate = new DateTime(1970, 1, 1).AddSeconds(start);
            var endDate = new DateTime(1970, 1, 1).AddSeconds(end);

            var filter = IssueFilterHelper.GetFilter(filterForm, UserContext);
            var issues = IssueManager.GetByStartDate(startDate, endDate, filter);

            ICollection<CalendarItem> result = new Collection<CalendarItem>();

            if (issues.Any())
                foreach (var issue in issues)
                {
                    // The "S" prefix marks the item as a start-date entry, which is what makes
                    // DropSave move the start date when it is dragged.
                    var item = CreateCalendarItem(issue, "S", calendarOptions);

                    SetColours(issue, item, "startdate", calendarOptions, issues);

                    // Both ends use the start date with its time cleared, so each issue shows as a
                    // one-day entry on its start day. Value throws if an issue has no start date.
                    item.SetStartDate(issue.StartDate.Value.ClearTime());
                    item.SetEndDate(issue.StartDate.Value.ClearTime());

                    result.Add(item);
                }

            var response = JsonResponse(calendarOptions, result);

            return Json(response);
        }

        /// <summary>
        /// Mirrors StartDate but queries by due date and prefixes ids with "D". Unlike StartDate,
        /// it keeps the due time instead of clearing it.
        /// </summary>
        public ActionResult DueDate(int start, int end, string options, string filterForm)
        {
            if (!CanSeeProjectArea(Gemini.Commons.Permissions.AreaVisibility.Calendar))
                return JsonNoPermissions();

            var calendarOptions = JsonConvert.DeserializeObject<CalendarOptions>(options);
            var startDate = new DateTime(1970, 1, 1).AddSeconds(start);
            var endDate = new DateTime(1970, 1, 1).AddSeconds(end);

            var filter = IssueFilterHelper.GetFilter(filterForm, UserContext);
            var issues = IssueManager.GetByDueDate(startDate, endDate, filter);

            ICollection<CalendarItem> result = new Collection<CalendarItem>();

            if (issues.Any())
                foreach (var issue in issues)
                {
                    var item = CreateCalendarItem(issue, "D", calendarOptions);

                    SetColours(issue, item, "duedate", calendarOptions, issues);
                    item.SetStartDate(issue.DueDate.Value);
                    item.SetEndDate(issue.DueDate.Value);

                    result.Add(item);
                }

            var response = JsonResponse(calendarOptions, result);

            return Json(response);
        }

        /// <summary>
        /// Merges three queries into one list of spans, so an issue may be found more than once
        /// before the duplicate pass below.
        /// </summary>
        public ActionResult Gantt(int start, int end, string options, string filterForm)
        {
            if (!CanSeeProjectArea(Gemini.Commons.Permissions.AreaVisibility.Calendar))
                return JsonNoPermissions();

            var calendarOptions = JsonConvert.DeserializeObject<CalendarOptions>(options);
            var startDate = new DateTime(1970, 1, 1).AddSeconds(start);
            var endDate = new DateTime(1970, 1, 1).AddSeconds(end);

            var filter = IssueFilterHelper.GetFilter(filterForm, UserContext);
            // The start-date query gets its own IssuesFilter built from filter. The due-date query
            // and GetFiltered use filter itself, which is rewritten after the first two queries
            // run.
            var startDateResults = IssueManager.GetByStartDate(startDate, endDate, new IssuesFilter(filter));
            var dueDateResults = IssueManager.GetByDueDate(startDate, endDate, filter);
            if (dueDateResults.Count > 0)
                startDateResults.AddRange(dueDateResults);

            // For the third query the filter's date bounds are replaced: the final start date
            // becomes the window start, the initial due date becomes the window end, and the other
            // two bounds are cleared. ToString formats both dates in the current culture.
            filter.FinalStartDate = startDate.ToString();
            filter.InitialStartDate = string.Empty;
            filter.InitialDueDate = endDate.ToString();
            filter.FinalDueDate = string.Empty;


            var queryResults = IssueManager.GetFiltered(filter, false);
            if (queryResults.Count > 0)
                startDateResults.AddRange(queryResults);


            ICollection<CalendarItem> result = new Collection<CalendarItem>();

            if (startDateResults.Any())
            {
                // Ids already turned into items; the first copy of an issue wins, in the order
                // start-date results, due-date results, then filtered results.
                var duplicates = new Dictionary<int, int>();

                foreach (var issue in startDateResults)
                {
                    if (duplicates.ContainsKey(issue.Id)) continue;

                    var item = CreateCalendarItem(issue, "G", calendarOptions);

                    // Colours are mapped against the full merged list, duplicates included.
                    SetColours(issue, item, "gantt", calendarOptions, startDateResults);

                    // Either date may be null here, so each end is set only when a value is
                    // present.
                    if (issue.StartDate != null)
                        item.SetStartDate(issue.StartDate.Value);
                    if (issue.DueDate != null)
                        item.SetEndDate(issue.DueDate.Value);

                    result.Add(item);
                    duplicates.Add(issue.Id, issue.Id);
                }
            }

            var response = JsonResponse(calendarOptions, result);

            return Json(response);
        }

        /// <summary>
        /// issueId is an item id built by CreateCalendarItem: the first character is the mode and
        /// the rest is the issue id. For example, "D42" gives mode D and issue 42.
        /// </summary>
        public ActionResult DropSave(string issueId, int daysOffset, int minutesOffset)
        {
            var id = issueId.Substring(1).ToInt();
            var mode = issueId.Substring(0, 1);

            var issueResult = IssueManager.Get(id);

            // A missing date is copied from the other one, so both have values below. If both are
            // null, each becomes DateTime.MinValue.
            if (issueResult.Entity.DueDate == null)
                issueResult.Entity.DueDate = issueResult.Entity.StartDate.GetValueOrDefault();

            if (issueResult.Entity.StartDate == null)
                issueResult.Entity.StartDate = issueResult.Entity.DueDate.GetValueOrDefault();

            bool error = false;
            if (mode == "D")
            {
                if (!PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.Update, Gemini.Commons.Permissions.ItemAttributeVisibility.DueDate,
                    issueResult.Project, issueResult))
                    return JsonNoPermissions();

                // Records whether start and due fell on the same day before the move. Only in that
                // case is a drag that puts start after due repaired rather than rejected.
                error = issueResult.Entity.DueDate.Value.ClearTime() == issueResult.Entity.StartDate.Value.ClearTime();

                issueResult.Entity.DueDate = issueResult.Entity.DueDate.Value.AddDays(daysOffset).AddMinutes(minutesOffset);
            }
            else if (mode == "S")
            {

                if (!PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.Update, Gemini.Commons.Permissions.ItemAttributeVisibility.StartDate,
                    issueResult.Project, issueResult))
                    return JsonNoPermissions();

                error = issueResult.Entity.DueDate.Value.ClearTime() == issueResult.Entity.StartDate.Value.ClearTime();

                issueResult.Entity.StartDate = issueResult.Entity.StartDate.Value.AddDays(daysOffset).AddMinutes(minutesOffset);
            }
            else
            {
                // Any other prefix, such as "G" from the Gantt view, moves the whole span. So both
                // dates need update permission, and both shift by the same offset, which keeps
                // their order.
                if (!PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.Update, Gemini.Commons.Permissions.ItemAttributeVisibility.DueDate,
                    issueResult.Project, issueResult)
                    || !PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.Update, Gemini.Commons.Permissions.ItemAttributeVisibility.StartDate,
                    issueResult.Project, issueResult))
                    return JsonNoPermissions();
                issueResult.Entity.StartDate = issueResult.Entity.StartDate.Value.AddDays(daysOffset).AddMinutes(minutesOffset);
                issueResult.Entity.DueDate = issueResult.Entity.DueDate.Value.AddDays(daysOffset).AddMinutes(minutesOffset);
            }

            // Example: start Monday and due Tuesday, with start dragged +3 days to Thursday,
            // leaves error false, so the move is rejected. If both dates had been on Monday, error
            // is true and the other date is aligned instead. Mode G never sets error, so a G move
            // is rejected if start already followed due.
            if (issueResult.Entity.StartDate > issueResult.Entity.DueDate)
            {
                if (error)
                {
                    if (mode == "S")
                        issueResult.Entity.DueDate = issueResult.StartDate;
                    else if (mode == "D")
                        issueResult.Entity.StartDate = issueResult.DueDate;
                }
                else
                {
                    // Rejected moves return Success false and save nothing.
                    var result = new JsonResponse { Success = false };
                    return Json(result);
                }
            }
            IssueManager.Update(issueResult.Entity);

            var response = new JsonResponse { Success = true, Message = "OK" };
            return Json(response);
        }

        /// <summary>
        /// Resizing keeps the start date and moves only the due date. The prefix letter of issueId
        /// is skipped, yet update permission on both dates is still required.
        /// </summary>
        public ActionResult ResizeSave(string issueId, int daysOffset, int minutesOffset, int? jobId)
        {
            var id = issueId.Substring(1).ToInt();

            var issueResult = IssueManager.Get(id);

            if (!PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.Update, Gemini.Commons.Permissions.ItemAttributeVisibility.DueDate,
                issueResult.Project, issueResult)
                || !PermissionsManager.CanSeeAttribute(Gemini.Commons.Permissions.ItemAction.Update, Gemini.Commons.Permissions.ItemAttributeVisibility.StartDate,
                issueResult.Project, issueResult))
                return JsonNoPermissions();

            // Same null filling as DropSave, so a missing due date starts from the start date
            // before the offset is added.
            if (issueResult.Entity.DueDate == null)
                issueResult.Entity.DueDate = issueResult.Entity.StartDate.GetValueOrDefault();

            if (issueResult.Entity.StartDate == null)
                issueResult.Entity.StartDate = issueResult.Entity.DueDate.GetValueOrDefault();

            // For example, daysOffset 2 and minutesOffset 30 move a due date of the 10th at 09:00
            // to the 12th at 09:30.
            issueResult.Entity.DueDate = issueResult.DueDate.Value.AddDays(daysOffset).AddMinutes(minutesOffset);

            IssueManager.Update(issueResult.Entity);

            var response = new JsonResponse { Success = true };
            return Json(response);
        }

        /// <summary>
        /// Every calendar action ends here. It stores the options JSON on CurrentCard under the
        /// Calendar page key and points the card's Url at the calendar workspace, so the card
        /// returned alongside the items reflects the current view.
        /// </summary>
        JsonResponse JsonResponse(CalendarOptions options, ICollection<CalendarItem> result)
        {
            CurrentCard.Options[ProjectTemplatePageType.Calendar.ToString()] = options.ToJson();
            CurrentCard.Url = NavigationHelper.GetWorkspaceUrl(ProjectTemplatePageType.Calendar, "", "");

            var response = new JsonResponse { Success = true, Result = new { items = result, card = CurrentCard } };

            return response;
        }

        CalendarItem CreateCalendarItem(IssueDto issue, string prefix, CalendarOptions calendarOptions)
        {
            // The Id prefix is what DropSave parses back, so the two must stay in step.
            // Description appends "(Start)" or "(Due)" from the resources for S and D items and
            // nothing for G. Only Gantt items are resizable.
            var item = new CalendarItem
            {
                Id = prefix + issue.Id.ToString(),
                RefId = issue.Id,
                AllDay = true,
                Title = string.Format("{0}", issue.IssueKey),
                Editable = IsEditable(issue),
                Url = NavigationHelper.GetIssueUrl(UserContext, issue.Project.Id,
                issue.EscapedProjectCode, issue.Id, issue.AsOf),
                Description = string.Format("{0} {1}", issue.Title, prefix == "S" ? getSymbol(GetResource(ResourceKeys.Start)) : prefix == "D" ? getSymbol(GetResource(ResourceKeys.Due)) : ""),
                Resizable = prefix == "G",
                Draggable = true
            };


            // ColorText is the label the colour stands for. A ColorMode not listed here leaves it
            // at the item's initial value, and DateRanges blanks it.
            switch (calendarOptions.ColorMode)
            {
                case "Type":
                    item.ColorText = issue.Type;
                    break;
                case "Project":
                   item.ColorText =string.Format("{0} ({1})",issue.ProjectName,issue.ProjectCode);
                    break;
                case "Severity":
                    item.ColorText = issue.Severity;
                    break;
                case "Priority":
                    item.ColorText = issue.Priority;
                    break;
                case "Resource":
                    // Resource, Component and Status fall back to the None resource text when the
                    // issue has no value.
                    item.ColorText = !string.IsNullOrEmpty(issue.ResourceNames) ? issue.ResourceNames : GetResource(ResourceKeys.None);
                    break;
                case "Component":
                    item.ColorText = !string.IsNullOrEmpty(issue.ComponentNames) ? issue.ComponentNames : GetResource(ResourceKeys.None);
                    break;
                case "Status":
                    item.ColorText = !string.IsNullOrEmpty(issue.Status) ? issue.Status : GetResource(ResourceKeys.None);
                    break;
                case "DateRanges":
                    item.ColorText = string.Empty;
                    break;
            }

            return item;
        }

        /// <summary>
        /// Wraps text in parentheses, e.g. "Due" becomes "(Due)".
        /// </summary>
        string getSymbol(string text)
        {
            return String.Format("({0})", text);
        }
        void SetColours(IssueDto item, CalendarItem calendarItem, string viewmode, CalendarOptions calendarOptions, IList<IssueDto> ids)
        {
            if (calendarOptions.ColorMode == "DateRanges")
            {

                // DateRanges mode uses fixed classes: due-date entries get one class, and
                // start-date and Gantt entries share another. A view mode not listed leaves
                // ClassName unset.
                switch (viewmode)
                {
                    case "duedate":
                        calendarItem.ClassName = "resource-0";
                        break;
                    case "startdate":
                        calendarItem.ClassName = "resource-14";
                        break;
                    case "gantt":
                        calendarItem.ClassName = "resource-14";
                        break;
                }

            }
            else
                calendarItem.ClassName = Singleton<ScriptManager>.Instance.MapColor(item, calendarOptions.ColorMode, ids);

        }

        /// <summary>
        /// An item counts as editable when the user may edit either its start date or its due date.
        /// </summary>
        bool IsEditable(IssueDto issue)
        {
            return PermissionsManager.CanDoAction(Gemini.Commons.Permissions.UserAction.Edit, Gemini.Commons.Permissions.ItemAttributeVisibility.StartDate,
                issue.Project, issue, 0) || PermissionsManager.CanDoAction(Gemini.Commons.Permissions.UserAction.Edit, Gemini.Commons.Permissions.ItemAttributeVisibility.DueDate,
                issue.Project, issue, 0);
        }


        /// <summary>
        /// Builds the activity timeline for a revision date range and returns it as rendered HTML
        /// together with the card.
        /// </summary>
        public ActionResult Timeline(string filter)
        {
            var model = new ActivityTimelineModel();
            DateTime? startDate, endDate;
            var issueFilter = IssueFilterHelper.GetFilter(filter, this.UserContext);
            
            startDate = ParseDateString.GetDateForString(issueFilter.RevisedAfter);
            if (startDate.IsNull()) {
                // An unreadable or missing RevisedAfter defaults to 14 days before now, and a
                // missing RevisedBefore to now.
                startDate = DateTime.Now.AddDays(-14);
                // The default is written back onto the filter so that the stored card options,
                // CurrentCard.Filter and ActivityHelper all see the same range.
                issueFilter.RevisedAfter = startDate.ToShortDateString();
            }

            endDate = ParseDateString.GetDateForString(issueFilter.RevisedBefore);
            if (endDate.IsNull()) {
                endDate = DateTime.Now;
                issueFilter.RevisedBefore = endDate.ToShortDateString();
            }

            // The range is saved as "after|before" in the date strings as they stand on the
            // filter, under the key the timeline page reads it back from.
            CurrentCard.Options[ProjectTemplatePageType.Timeline.ToString()] = string.Format("{0}|{1}", issueFilter.RevisedAfter, issueFilter.RevisedBefore);
            CurrentCard.Filter = issueFilter;

            model.ToDate = endDate.Value;
            model.FromDate = startDate.Value;

            // ActivityHelper returns the model to use, which replaces the local one after FromDate
            // and ToDate are set.
            model=ActivityHelper.GetModel(model, issueFilter, UserManager, IssueManager); 
            return JsonSuccess(new { results = RenderPartialViewToString(this, "~/views/activity/_timeline.cshtml", model), card = CurrentCard });
        }
    }
}
