/*
 * Holds personal dashboard data: counts and lists for items created, assigned and followed, plus
 * display flags and a label select list. The three lists start empty and AllLabels stays null
 * until set. The counts are stored apart from the lists, so nothing ties them to the list lengths.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models
{
    public class PersonalDashboardModel : BaseModel
    {
        public int CreatedCount { get; set; }
        public int AssignedCount { get; set; }
        public int FollowingCount { get; set; }
        public List<IssueDto> Assigned { get; set; }
        public List<IssueDto> Following { get; set; }
        public List<IssueDto> Created { get; set; }
        public bool UseGravatar { get; set; }
        public bool EmptyState { get; set; }
        public bool ManageAlerts { get; set; }
        public SelectList   AllLabels { get; set; }

        public PersonalDashboardModel()
        {
            Assigned    = new List<IssueDto>();
            Following   = new List<IssueDto>();
            Created     = new List<IssueDto>();
        }
    }
}
