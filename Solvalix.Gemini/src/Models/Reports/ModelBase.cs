/*
 * Report view models for graphs, item summaries, time reports and resource allocation.
 * GraphResultModel takes counted graph items and computes each item's share within its GraphKeyId
 * group. It fills reference names through an optional callback, then serves the items with the
 * highest counts. The other classes hold per-item and per-user figures, with a few members that
 * format minutes or derive totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solvalix.Gemini.Models.Reports
{
    public class GraphResultModel
    {
        /// <summary>
        /// Mutates the given items in place: percentages are set per GraphKeyId group, and
        /// GraphRefName is filled only when getRefName is supplied.
        /// </summary>
        public GraphResultModel(IEnumerable<GraphResultItemModel> items, Func<int, string> getRefName)
        {
            _items = items;
            foreach (var batch in _items.GroupBy(i => i.GraphKeyId))
            {
                var total = batch.Sum(i => i.GraphCount);
                foreach (var item in batch)
                {
                    // Share within the group, e.g. counts 3 and 1 under one key give 75 and 25; a
                    // group whose counts sum to 0 gives 0 instead of dividing by zero.
                    item.GraphPercent = total == 0 ? 0 : (Convert.ToDouble(item.GraphCount) / total) * 100;
                    if (getRefName != null)
                    {
                        item.GraphRefName = getRefName(item.GraphRefId);
                    }
                }
            }
        }

        public IEnumerable<GraphResultItemModel> ByRefId(int id, int numToShow)
        {
            // Filters on GraphKeyId, not GraphRefId, then returns up to numToShow items by
            // descending count; zero or a negative count yields nothing.
            return _items.Where(i => i.GraphKeyId == id).OrderByDescending(i => i.GraphCount).Take(numToShow);
        }

        public IEnumerable<GraphResultItemModel> All(int numToShow)
        {
            // Ranks across all keys at once, so the percentages of the returned items need not add
            // up to 100.
            return _items.OrderByDescending(i => i.GraphCount).Take(numToShow);
        }

        readonly IEnumerable<GraphResultItemModel> _items;
    }

    public class GraphResultItemModel
    {
        public int GraphKeyId { get; set; }
        public string GraphKeyName { get; set; }
        public int GraphRefId { get; set; }
        public string GraphRefName { get; set; }
        public int GraphCount { get; set; }
        public double? GraphPercent { get; set; }
        public string FilterName { get; set; }
        public List<int> GraphKeys { get; set; }

        public GraphResultItemModel()
        {
            GraphKeys = new List<int>();
        }
    }

    public class ItemSummaryModel
    {
        public int DataItemId { get; set; }
        public string ItemName { get; set; }
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public int TotalIssues { get; set; }
        public int ClosedIssues { get; set; }
        /// <summary>
        /// OpenIssues is always TotalIssues minus ClosedIssues; the setter discards any assigned
        /// value.
        /// </summary>
        public int OpenIssues { get { return TotalIssues - ClosedIssues; } set { } }
        public int AverageTimeToCloseInMinutes { get; set; }
        public int LastReleaseCount { get; set; }
        public int NextReleaseCount { get; set; }
        public int NextNextReleaseCount { get; set; }
        public IEnumerable<GraphResultItemModel> TypeGraph { get; set; }
        public IEnumerable<GraphResultItemModel> StatusGraph { get; set; }
        /// <summary>
        /// ProjectId 4, DataItemId 9 and prefix "a" give "T-a-4-9"; the default empty prefix gives
        /// "T--4-9".
        /// </summary>
        public string TypeGraphKey(string prefix = "") { return string.Format("T-{0}-{1}-{2}", prefix, ProjectId, DataItemId); }
        public string StatusGraphKey(string prefix) { return string.Format("S-{0}-{1}-{2}", prefix, ProjectId, DataItemId); }
    }

    public class TimeReportModel
    {
        public string Display { get; set; }
        public DateTime? Date { get; set; }
        public string TimeTypeId { get; set; }
       public int Minutes { get; set; }
        /// <summary>
        /// The " #00" format pads minutes to two digits after a space: 135 gives "2h 15m" and 65
        /// gives "1h 05m".
        /// </summary>
        public string DisplayTime { get { return string.Format("{0}h{1: #00}m", Minutes / 60, Minutes % 60); } }
        public int KeyId { get; set; }
        public object ReportItem { get; set; }
        public ICollection<TimeReportModel> SubItems { get; set; }
    }

   public class ResourceAllocationModel
   { 
      public int UserId { get; set; }
      public string FullName { get; set; }
      public int Day { get; set; }
      public int Month { get; set; }
      public int Year { get; set; }
      public int Minutes { get; set; }
      public int Closed { get; set; }
      public DateTime StartDate { get; set; }
      public DateTime? DueDate { get; set; }
      public bool OverLoad { get; set; }

      private int? _total;
      public double Total
      {
         get
         {
            // With no stored total (or a stored 0), positive Minutes are converted to hours, e.g.
            // 90 gives 1.5; otherwise the stored whole number is returned.
            if (Minutes > 0 && (_total ?? 0) == 0)
               return Minutes / 60d;
            return _total ?? 0;
         }
         set
         {
            // The assigned value is truncated to an int, so setting 2.7 stores and later returns
            // 2.
            _total = (int)value;
         }
      }
   }

   public class ResourceAllocationCalendarModel
   {
      public int UserId { get; set; }
      public string FullName { get; set; }
      public DateTime StartDate { get; set; }
      public int Mins { get; set; }
      public bool OverLoad { get; set; }
   }
}
