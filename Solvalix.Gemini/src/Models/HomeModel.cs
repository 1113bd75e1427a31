/*
 * Holds activity lists for a home view, split by due and recent status, and a drilldown model for
 * one section with its title and colour class. All members are public fields initialised empty, so
 * they are not null unless reassigned.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models
{
    public class ActivityModel : BaseIssueModel
    {
        public List<IssueDto> Overdue = new List<IssueDto>();
        public List<IssueDto> DueToday = new List<IssueDto>();
        public List<IssueDto> DueTomorrow = new List<IssueDto>();
        public List<IssueDto> OpenedRecently = new List<IssueDto>();
        public List<IssueDto> ClosedRecently = new List<IssueDto>();
    }

    public class ActivityDrilldownModel : BaseIssueModel
    {
        public List<IssueDto> Issues = new List<IssueDto>();
        public string SectionTitle = string.Empty;
        public string ColorClass = string.Empty;
    }
}
