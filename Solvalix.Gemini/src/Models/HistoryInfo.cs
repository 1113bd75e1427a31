/*
 * Models test history as a tree: HistoryInfo holds a plan issue and its runs, each HistoryRunInfo
 * holds a test run and its cases, and each HistoryCaseInfo holds a case issue and its run steps.
 * Every level also carries a HistorySelected. Runs and cases also carry a HistoryIssuesRaised,
 * which pairs issues with a selection of its own. Only HistoryIssuesRaised has a constructor, so
 * elsewhere lists and links start null.
 */
using Solvalix.Gemini.Commons.Dto;
using System.Collections.Generic;

namespace Solvalix.Gemini.Models
{
    public class HistoryCaseInfo
    {
        public int                      Id { get; set; }
        public List<Commons.Entity.TestRunStep> RunSteps { get; set; }
        public IssueDto                 Case { get; set; }
        public bool                     First { get; set; }
        public HistoryIssuesRaised      IssuesRaised { get; set; }
        public HistorySelected      HistorySelected { get; set; }
    }

    public class HistoryRunInfo
    {
        public int                      Id { get; set; }
        public List<HistoryCaseInfo>    Cases { get; set; }
        public TestRunDto               Run { get; set; }
        public bool                     First { get; set; }
        public HistoryIssuesRaised      IssuesRaised { get; set; }
        public HistorySelected          HistorySelected { get; set; }
    }

    /// <summary>
    /// Four ids naming the chosen run, case, step and issue; each is 0 until set.
    /// </summary>
    public class HistorySelected
    {
        public int                      SelectedRun { get; set; }
        public int                      SelectedCase { get; set; }
        public int                      SelectedStep { get; set; }
        public int                      SelectedIssue { get; set; }
    }

    public class HistoryInfo
    {
        public int                      Id { get; set; }
        public List<HistoryRunInfo>     Runs { get; set; }
        public IssueDto                 Plan { get; set; }
        public HistorySelected          HistorySelected { get; set; }
    }

    public class HistoryIssuesRaised
    {
        /// <summary>
        /// Assigns both arguments as they come, without checks, so a null argument stays null.
        /// </summary>
        public HistoryIssuesRaised(IEnumerable<IssueDto> issues, HistorySelected historySelected)
        {
            Issues                      = issues;
            HistorySelected             = historySelected;
        }

        public IEnumerable<IssueDto>    Issues { get; set; }
        public HistorySelected          HistorySelected { get; set; }
    }
}
