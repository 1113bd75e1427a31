/*
 * Carries report page data: per-item weekly created and closed counts with their totals, the
 * report menu with the chosen options, and a PDF link built from those options. ReportsModel
 * creates its ReportOptions in the constructor and builds the Reports select list from ReportMenu
 * and ReportOptions.Reports on every read. GeneratePdfUrl copies the current Reports value and
 * dates into PdfUrl once, so later changes need another call.
 */
using Solvalix.Gemini.Commons.Dto;
using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Solvalix.Gemini.Models.Reports
{
    /// <summary>
    /// Counts for one item in twelve weekly buckets, W0 to W11, beside a WeekCommencing date; the
    /// totals are computed on each read, not stored.
    /// </summary>
    public class ItemActivityModel
    {
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public DateTime WeekCommencing { get; set; }

        public int CreatedW0 { get; set; }
        public int CreatedW1 { get; set; }
        public int CreatedW2 { get; set; }
        public int CreatedW3 { get; set; }
        public int CreatedW4 { get; set; }
        public int CreatedW5 { get; set; }
        public int CreatedW6 { get; set; }
        public int CreatedW7 { get; set; }
        public int CreatedW8 { get; set; }
        public int CreatedW9 { get; set; }
        public int CreatedW10 { get; set; }
        public int CreatedW11 { get; set; }

        public int ClosedW0 { get; set; }
        public int ClosedW1 { get; set; }
        public int ClosedW2 { get; set; }
        public int ClosedW3 { get; set; }
        public int ClosedW4 { get; set; }
        public int ClosedW5 { get; set; }
        public int ClosedW6 { get; set; }
        public int ClosedW7 { get; set; }
        public int ClosedW8 { get; set; }
        public int ClosedW9 { get; set; }
        public int ClosedW10 { get; set; }
        public int ClosedW11 { get; set; }

        /// <summary>
        /// Sums all twelve created buckets; for example, CreatedW0 = 3 and CreatedW5 = 2 with the
        /// rest zero gives 5.
        /// </summary>
        public int TotalCreated { get { return CreatedW0 + CreatedW1 + CreatedW2 + CreatedW3 + CreatedW4 + CreatedW5 + CreatedW6 + CreatedW7 + CreatedW8 + CreatedW9 + CreatedW10 + CreatedW11; } }
        public int TotalClosed { get { return ClosedW0 + ClosedW1 + ClosedW2 + ClosedW3 + ClosedW4 + ClosedW5 + ClosedW6 + ClosedW7 + ClosedW8 + ClosedW9 + ClosedW10 + ClosedW11; } }
    }

    public class IssueTimeModel
    {
    }

    public class ReportsModel : BaseModel
    {
        /// <summary>
        /// Creates ReportOptions so the Reports property can read ReportOptions.Reports; ReportMenu
        /// is left null.
        /// </summary>
        public ReportsModel()
        {
            ReportOptions = new ReportOptions();
        }


        public Dictionary<int, string> ReportMenu { get; set; }
        public ReportOptions ReportOptions { get; set; }

        public IEnumerable<SelectListItem> Reports
        {
            get
            {
                // Builds a new SelectList on each read. Dictionary keys become option values,
                // dictionary values become the text, and the entry whose key matches
                // ReportOptions.Reports is selected: for ReportMenu {1: A, 11: B} and Reports 11,
                // B is selected. SelectList throws ArgumentNullException on null items, so
                // ReportMenu must be set before this is read.
                return new SelectList(ReportMenu, "Key", "Value", ReportOptions.Reports);
            }
        }

        /// <summary>
        /// Values are grouped by tens: activity reports 1 to 6, summaries 11 to 13, resource
        /// allocation 20, project summaries 30 to 38, group-by 40, and time reports 50, 51 and 53.
        /// </summary>
        public enum ReportTypes
        {
            ActivityByComponent = 1,
            ActivityByType = 2,
            ActivityByPriority = 3,
            ActivityByResource = 4,
            ActivityBySeverity = 5,
            ActivityByVersion = 6,

            SummaryByComponent = 11,
            SummaryByType = 12,
            SummaryByVersion = 13,

            ResourceAllocation = 20,

            ProjectSummary = 30,
            ProjectSummaryComponent = 31,
            ProjectSummaryVersion = 32,
            ProjectSummaryResource = 33,
            ProjectSummaryType = 34,
            ProjectSummaryPriority = 35,
            ProjectSummarySeverity = 36,
            ProjectSummaryStatus = 37,
            ProjectSummaryResolution = 38,

            GroupBy = 40,

            TimeReport = 50,
            TimeReportProject = 51,
            TimeReportUser = 53,
        }

        public IEnumerable<SelectListItem> FieldList { get; set; }

        public IEnumerable<SelectListItem> FilterList { get; set; }

        public IEnumerable<SelectListItem> TimeList { get; set; }

        public IEnumerable<SelectListItem> ProjectList { get; set; }

        public IEnumerable<SelectListItem> ResourceList { get; set; }

        public IEnumerable<SelectListItem> GroupByList { get; set; }
    }

    public class ReportOptions
    {
        public int Reports { get; set; }

        public Dictionary<string, string> Parameters { get; set; }

        public DateTime? EndDate { get; set; }

        public string EndDateDisplay
        {
            get
            {
                // ToShortDateString follows the current culture's short date pattern; a null date
                // gives an empty string.
                return EndDate != null ? EndDate.Value.ToShortDateString() : string.Empty;
            }
        }

        public DateTime? StartDate { get; set; }

        public string StartDateDisplay
        {
            get
            {
                return StartDate != null ? StartDate.Value.ToShortDateString() : string.Empty;
            }
        }

        private string _subChart;
        public string SubChart { get { return _subChart; } set { _subChart = value; } }

        public bool? ProjectSummaryChart { get; set; }

        public string PdfUrl { get; set; }

        public string FieldId { get; set; }
        public int? FilterId { get; set; }

        public int[] ProjectId { get; set; }

        public int[] ResourceId { get; set; }

        public string[] TimeTypeId { get; set; }

        public int GroupBy { get; set; }

        public void GeneratePdfUrl(ProjectDto projectDto)
        {
            // Dates use the current culture's short date format, and a missing date leaves its
            // parameter empty. With Reports 12 and no dates, the result is the reports page
            // address from NavigationHelper followed by ?Reports=12&StartDate=&EndDate=
            var start = StartDate != null ? StartDate.Value.ToShortDateString() : "";
            var end = EndDate != null ? EndDate.Value.ToShortDateString() : "";        

            PdfUrl = string.Format("{0}?Reports={1}&StartDate={2}&EndDate={3}",
                Solvalix.Gemini.Infrastructure.Helpers.NavigationHelper.GetReportsPageUrl(projectDto, ""),
                Reports, start, end);
        }
    }
}
