/*
 * Serves two project pages, a revision timeline and a calendar. Each builds its issue filter from
 * the current card, if no session filter is in use and the card's type matches the page, or else
 * from the session store keyed by card id. Both transform that filter, set the current project
 * from it, fill the model's filter section, write the filter back to the session and log a view
 * audit. The timeline also keeps its date window in the card options as "after|before" text. The
 * six activity-list actions return GoAway without building anything.
 */
using System;
using System.Web.Mvc;

using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Infrastructure;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Models;

namespace Solvalix.Gemini.Controllers
{
    /// <summary>
    /// Turns output caching off, so every request rebuilds the page from the current card and
    /// session state.
    /// </summary>
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class ActivityController : BaseViewController
    {
        #region Activity

        /// <summary>
        /// Each action in this region only returns GoAway, whatever page type it is tagged with.
        /// </summary>
        [GeminiPageType(ProjectTemplatePageType.Activity)]
        public ActionResult Activity()
        {
            return GoAway();
        }

        [GeminiPageType(ProjectTemplatePageType.OpenedRecently)]
        public ActionResult OpenedRecently()
        {
            return GoAway();
        }

        [GeminiPageType(ProjectTemplatePageType.ClosedRecently)]
        public ActionResult ClosedRecently()
        {
            return GoAway();
        }

        [GeminiPageType(ProjectTemplatePageType.DueTomorrow)]
        public ActionResult DueTomorrow()
        {
            return GoAway();
        }

        [GeminiPageType(ProjectTemplatePageType.DueToday)]
        public ActionResult DueToday()
        {
            return GoAway();
        }

        [GeminiPageType(ProjectTemplatePageType.Overdue)]
        public ActionResult Overdue()
        {
            return GoAway();
        }
        #endregion

        [GeminiPageType(ProjectTemplatePageType.Timeline)]
        [CompressFilter]
        public ActionResult Timeline()
        {
            var model = GetModel<ActivityTimelineModel>(new HeaderTextItem(GetResource(ResourceKeys.Timeline)));

            // The card's saved filter is used only when no session filter is active and the card
            // is a Timeline card; otherwise the session copy is used, or a new project filter for
            // the current user and project.
            IssuesFilter filter = (!IsSessionFilter() && CurrentCard.CardType == ProjectTemplatePageType.Timeline) ? CurrentCard.Filter :
                                                                                    HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id));

            // Year 1 means "no date". TryParse also leaves DateTime.MinValue, which is in year 1,
            // when it fails, so the year test below catches both a missing and an unparseable
            // value.
            DateTime from = new DateTime(1,1,1);
            DateTime to  = new DateTime(1,1,1);

            string[] values;

            // Splitting is done only when the stored text holds a "|", so values[1] exists; text
            // such as "A|B" gives A as the start and B as the end.
            if (!IsSessionFilter() && CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Timeline.ToString()) && CurrentCard.Options[ProjectTemplatePageType.Timeline.ToString()].Contains("|"))
            {
                values = CurrentCard.Options[ProjectTemplatePageType.Timeline.ToString()].Split('|');
                DateTime.TryParse(values[0], out from);
                DateTime.TryParse(values[1], out to);
            }

            // The stored window overrides the filter only when both ends parsed; if just one
            // parsed, the filter's own dates are used.
            bool hasSpecifiedDateOverride = from.Year > 1 && to.Year > 1;

            if (hasSpecifiedDateOverride)
            {
                model.FromDate = from;
                model.ToDate = to;
                filter.RevisedAfter = model.FromDate.ToShortDateString();
                filter.RevisedBefore = model.ToDate.ToShortDateString();
                
            }
            else
            {
                // With no start in the filter, the window begins 14 days before now.
                if (filter.RevisedAfter.IsEmpty())     
                {
                    model.FromDate = DateTime.Now.AddDays(-14);
                    filter.RevisedAfter = model.FromDate.ToShortDateString();
                }
                else
                {
                    // An unparseable start still falls back to 14 days ago for the model, while
                    // the filter keeps its original text.
                    var fromDate = Solvalix.Foundation.Commons.Core.ParseDateString.GetDateForString(filter.RevisedAfter);
                    model.FromDate = fromDate.HasValue ? fromDate.Value : DateTime.Now.AddDays(-14);
                    filter.RevisedAfter = filter.RevisedAfter;
                }

                if (filter.RevisedBefore.IsEmpty())        
                {
                    model.ToDate = DateTime.Now;
                    filter.RevisedBefore = model.ToDate.ToShortDateString();
                }
                else
                {
                    var toDate = Solvalix.Foundation.Commons.Core.ParseDateString.GetDateForString(filter.RevisedBefore);
                    model.ToDate = toDate.HasValue ? toDate.Value : DateTime.Now;
                    filter.RevisedBefore = filter.RevisedBefore;
                }
            }

            // Saves the window in the "after|before" form that the parsing above reads back on the
            // next non-session visit.
            CurrentCard.Options[ProjectTemplatePageType.Timeline.ToString()] = string.Format("{0}|{1}", filter.RevisedAfter, filter.RevisedBefore);
            
            CurrentCard.Filter = filter;

            var transformedFilter = ItemFilterManager.TransformFilter(filter);

            base.SetCurrentProjectFromFilter(transformedFilter);
            model.Filter = IssueFilterHelper.PopulateModel(model.Filter, filter, transformedFilter, PermissionsManager, ItemFilterManager, IssueFilterHelper.GetViewableFields(filter, ProjectManager, MetaManager));
            
            // Fills the model's timeline entries from the filter, which now carries the resolved
            // date range.
            model = ActivityHelper.GetModel(model, filter, UserManager, IssueManager);

            // Stores the filter so that later requests reading the session filter for this card
            // see the same settings.
            HttpSessionManager.SetFilter(CurrentCard.Id, filter);

            LogProjectAudit(AreaVisibility.Activity, UserAction.View);

            return View(model);
        }

        [GeminiPageType(ProjectTemplatePageType.Calendar)]
        public ActionResult Calendar()
        {
            // Users who cannot see the project's calendar area are sent away before any filter
            // work is done.
            if (!CanSeeProjectArea(AreaVisibility.Calendar))
                return GoAway();

            IssuesFilter filter = (!IsSessionFilter() && CurrentCard.CardType == ProjectTemplatePageType.Calendar) ? CurrentCard.Filter :
                                                                                    HttpSessionManager.GetFilter(CurrentCard.Id, IssuesFilter.CreateProjectFilter(CurrentUser.Entity.Id, CurrentProject.Entity.Id));

            var transformedFilter = ItemFilterManager.TransformFilter(filter);
            base.SetCurrentProjectFromFilter(transformedFilter);

            var model = GetModel<ActivityCalendarModel>(new HeaderTextItem(GetResource(ResourceKeys.Calendar)));
            CalendarHelper calendarHelper = new CalendarHelper(UserContext);
            calendarHelper.BuildListValues(model);
            model.Styles = calendarHelper.InjectStyles();
            
            model.Filter = IssueFilterHelper.PopulateModel(model.Filter, filter, transformedFilter, PermissionsManager, ItemFilterManager, IssueFilterHelper.GetViewableFields(filter, ProjectManager, MetaManager));
           
            // Defaults are written only for a new card or one without calendar options, so saved
            // calendar settings are kept.
            if (!CurrentCard.IsExisting || !CurrentCard.Options.ContainsKey(ProjectTemplatePageType.Calendar.ToString()))
            {
                // Opens a month view on today's date, showing durations and colouring items by
                // date range.
                var options = new CalendarOptions { CurrentView = "month", ShowStart = false, ShowDue = false, ShowDuration = true, Day = DateTime.Now.Day, Month = DateTime.Now.Month, Year = DateTime.Now.Year, ColorMode = "DateRange" };
                CurrentCard.Options[ProjectTemplatePageType.Calendar.ToString()] = options.ToJson();
            }

            HttpSessionManager.SetFilter(CurrentCard.Id, filter);

            LogProjectAudit(AreaVisibility.Calendar, UserAction.View);
            return View(model);
        }
    }
}
