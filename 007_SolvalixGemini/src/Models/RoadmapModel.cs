using System;
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// The progress pages (roadmap, changelog, burndown) and the metrics widgets: the selected
    /// version's items and grid, its open and closed counts, the top statuses and types, the
    /// time totals in minutes and the release dates.
    /// </summary>
    public class RoadmapModel : BaseIssuesModel
    {
        public int VersionId { get; set; }

        public string VersionLabel { get; set; }

        /// <summary>
        /// The version list rendered as markup, one entry per version.
        /// </summary>
        public string VersionCards { get; set; }

        public ProjectTemplatePageType Type { get; set; }

        public int Open { get; set; }

        public int Closed { get; set; }

        /// <summary>
        /// Name, count and issues-page link of the statuses (and types) with the most items.
        /// </summary>
        public IEnumerable<Triple<string, int, string>> Statuses { get; set; }

        public IEnumerable<Triple<string, int, string>> Types { get; set; }

        public int Estimated { get; set; }

        public int Logged { get; set; }

        public int Remain { get; set; }

        public int TimeLoggedOver { get; set; }

        public DateTime? ReleaseStartDate { get; set; }

        public DateTime? ReleaseEndDate { get; set; }

        public DateTime? EstimatedEndDate { get; set; }

        /// <summary>
        /// The burndown's day count and whether it counts items, hours or points.
        /// </summary>
        public int Days { get; set; }

        public CountTypes ItemHours { get; set; }

        /// <summary>
        /// The statuses offered to count as closed on the burndown, the saved choice selected.
        /// </summary>
        public MultiSelectList StatusAsClosed { get; set; }

        /// <summary>
        /// The grid's sort fields as "field|flag" pairs.
        /// </summary>
        public string Sort { get; set; }
    }
}
