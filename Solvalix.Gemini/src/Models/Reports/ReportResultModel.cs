using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models.Reports
{
    /// <summary>
    /// What one report partial renders: the rows the report manager returned (each report has its
    /// own row type), the period, the projects, and the filter the rows link to.
    /// </summary>
    public class ReportResultModel
    {
        public dynamic Results { get; set; }

        public string Title { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int[] ProjectIds { get; set; }

        /// <summary>
        /// Per report: chart instead of table on the project summaries, hours instead of item
        /// counts on the allocation report.
        /// </summary>
        public bool Flag { get; set; }

        public bool IncludeClosed { get; set; }

        /// <summary>
        /// The items-page filter key a row links through, e.g. "components".
        /// </summary>
        public string FilterName { get; set; }

        public string FilterByClosedStatuses { get; set; }

        /// <summary>
        /// Labels by id, e.g. time type names on the time report.
        /// </summary>
        public Dictionary<int, string> Dictionary { get; set; }
    }
}
