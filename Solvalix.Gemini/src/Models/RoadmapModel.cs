using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Models
{
    /// <summary>
    /// One version's progress page (roadmap, changelog and burndown): its items as a grid, the
    /// open and closed counts, the time figures in minutes, the release dates and the burndown
    /// series the chart draws.
    /// </summary>
    public class RoadmapModel : BaseIssuesModel
    {
        public RoadmapModel()
        {
            VersionLabel = string.Empty;
            VersionCards = string.Empty;
            Sort = string.Empty;
            Statuses = new List<Triple<string, int, string>>();
            Types = new List<Triple<string, int, string>>();
            StatusAsClosed = new List<ListItem>();
            Burndown = new List<VersionBurndown>();
            Burnup = new List<VersionBurnup>();
            WorkBreakdown = new List<VersionWorkBreakdown>();
        }

        public int VersionId { get; set; }

        public string VersionLabel { get; set; }

        /// <summary>
        /// Roadmap, Changelog or Burndown.
        /// </summary>
        public ProjectTemplatePageType Type { get; set; }

        /// <summary>
        /// The version list beside the grid, as markup.
        /// </summary>
        public string VersionCards { get; set; }

        /// <summary>
        /// The grid's sort as "field|flag" pairs.
        /// </summary>
        public string Sort { get; set; }

        public int Open { get; set; }

        public int Closed { get; set; }

        /// <summary>
        /// The three statuses and types with the most items: name, count and a link to those items.
        /// </summary>
        public IEnumerable<Triple<string, int, string>> Statuses { get; set; }

        public IEnumerable<Triple<string, int, string>> Types { get; set; }

        /// <summary>
        /// Estimated, logged and remaining time and the time logged beyond the estimate, all in
        /// minutes.
        /// </summary>
        public int Estimated { get; set; }

        public int Logged { get; set; }

        public int Remain { get; set; }

        public int TimeLoggedOver { get; set; }

        public DateTime? ReleaseStartDate { get; set; }

        public DateTime? ReleaseEndDate { get; set; }

        /// <summary>
        /// When the open work reaches zero at the rate it has fallen so far; null when it has not
        /// fallen.
        /// </summary>
        public DateTime? EstimatedEndDate { get; set; }

        /// <summary>
        /// Days between two points of the burndown.
        /// </summary>
        public int Days { get; set; }

        /// <summary>
        /// What the burndown counts: items, hours or points.
        /// </summary>
        public CountTypes ItemHours { get; set; }

        /// <summary>
        /// The open statuses the user may count as closed, the chosen ones selected.
        /// </summary>
        public List<ListItem> StatusAsClosed { get; set; }

        public List<VersionBurndown> Burndown { get; set; }

        public List<VersionBurnup> Burnup { get; set; }

        /// <summary>
        /// Open items, time and points left per resource.
        /// </summary>
        public List<VersionWorkBreakdown> WorkBreakdown { get; set; }
    }
}
