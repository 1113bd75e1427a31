/*
 * Builds the planner's date columns. Each group date is snapped to the start of its day, week or
 * month, based on PlannerView.DateRangeProperty. The earliest and latest snapped dates then bound
 * a continuous series of tick values, and each tick later becomes a header label. Groups with no
 * date map to tick 0, which the label formatter shows as BENCH_STRING. The snapping, the series
 * and the labels must all use the same DateRangeProperty, or the ticks will not line up.
 * Navigation-card data and filtering are handed to the issue manager and ItemFilterManager.
 */
using Solvalix.Foundation.Commons;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Models;
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Returns one 0 for each group whose key is null (or whose snapped date has 0 ticks), in
        /// the order met. These are followed by the ticks of the periods spanning the earliest to
        /// latest dated group. Input order does not affect the period series, because min and max
        /// are tracked separately.
        /// </summary>
        private List<long> GetAllTicksInRange(IEnumerable<GroupResult> orderedIssues)
        {
            var result = new List<long>();
            // Stays false when no group has a date, so input with no dates yields only the zeros.
            bool hits = false;
            var minDate = long.MaxValue;
            var maxDate = long.MinValue;

            foreach(var group in orderedIssues)
            {
                // A key that is set is cast to DateTime, and this unboxing cast throws
                // InvalidCastException for any other type.
                var ticks = group.Key != null ? FormatDateTicks((DateTime)group.Key) : 0;

                if (ticks == 0)
                {
                    result.Add(0);
                    continue;
                }

                if (ticks < minDate)
                {
                    minDate = ticks;
                }

                if (ticks > maxDate)
                {
                    maxDate = ticks;
                }

                hits = true;
            }

            if(hits)
            {
                // A single distinct period yields one entry without calling the range helpers. For
                // example, under MONTHLY every group falls in the same month.
                if (minDate == maxDate)
                {
                    result.Add(minDate);
                }
                else
                {
                    var start = new DateTime(minDate);
                    var end = new DateTime(maxDate);
                    IEnumerable<DateTime> dates = null;
                    // The DateTime extension helpers build the series, so they decide whether the
                    // endpoints are included. Start and end are already snapped by
                    // FormatDateTicks.
                    switch (PlannerView.DateRangeProperty)
                    {
                        case Constants.PlannerDateRanges.DAILY:
                            dates = start.GetDaysBetween(end);
                            break;
                        case Constants.PlannerDateRanges.WEEKLY:
                            dates = start.GetWeeksBetween(end);
                            break;
                        case Constants.PlannerDateRanges.MONTHLY:
                            dates = start.GetMonthsBetween(end);
                            break;
                        default:
                            break;
                    }                    
                    foreach (var date in dates)
                    {
                        result.Add(date.Ticks);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Formats the Date Ticks according to the DateRangeProperty of the PlannerView
        /// </summary>
        /// <param name="dt">The DateTime to format</param>
        /// <returns>The Ticks of the formatted DateTime</returns>
        private long FormatDateTicks(DateTime dt)
        {
            // Snapping gives every date in the same period one shared tick value. For example,
            // under MONTHLY any day maps to the ticks of its month's first day, so the min/max and
            // the series in GetAllTicksInRange compare whole periods.
            dt = DateTimeExt.Date(dt);
            switch (PlannerView.DateRangeProperty)
            {
                case Constants.PlannerDateRanges.DAILY:
                    break;
                case Constants.PlannerDateRanges.WEEKLY:
                    dt = dt.FirstDayOfWeek();
                    break;
                case Constants.PlannerDateRanges.MONTHLY:
                    dt = dt.FirstDayOfMonth();
                    break;
                default:
                    break;
            }
            return dt.Ticks;
        }

        /// <summary>
        /// Formats the Column Header date label
        /// </summary>
        /// <param name="ticks">The Ticks to format</param>
        /// <returns>The DateTime.ToShortDateString() or a formatted Monthly string for the monthly PlannerView</returns>
        private string FormatDateLabel(long ticks)
        {
            // Tick 0 is the marker GetAllTicksInRange emits for groups without a date.
            if (ticks == 0) 
            {
                return BENCH_STRING;
            }
            if (PlannerView.DateRangeProperty == Constants.PlannerDateRanges.MONTHLY)
            {
                var dt = new DateTime(ticks);
                return dt.LongYearMonth();
            }
            else 
            {
                // ToShortDateString follows the current thread culture, so labels differ between
                // cultures.
                return new DateTime(ticks).ToShortDateString();
            }
        }

        public bool IsItemInFilter(NavigationCard card, IssueDto issue)
        {
            // A card without a filter matches no item, not every item.
            if (card.Filter == null)
            {
                return false;
            }

            return new ItemFilterManager(this).IsItemInFilter(issue, card.Filter);
        }

        public override CardDataModel OnNavigationCardShowData(NavigationCard card)
        {
            return _issueManager.OnNavigationCardShowData(card);
        }

        public override List<IssueDto> GetItems(NavigationCard card)
        {
            var result = new List<IssueDto>();

            // Without a filter, an empty list is returned and the issue manager is not queried.
            if (card.Filter != null)
            {
                result = _issueManager.GetFiltered(card.Filter, false);
            }

            return result;
        }
    }
}
