/*
 * Carries counts for one user as integer auto-properties. These are the open, due-this-week and
 * overdue issue counts, logged and estimated totals split into hours and minutes, and estimated
 * and logged time split into days, hours and minutes. Nothing converts between the two splits;
 * each value is stored as set.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [XmlInclude(typeof(UserSummaryEN))]
    [Serializable]
    public class UserSummaryEN : BaseEN
    {
        public int UserID { get; set; }
        public int OpenIssues { get; set; }
        public int IssuesDueThisWeek { get; set; }
        public int IssuesOverdue { get; set; }
        public int TotalLoggedHours { get; set; }
        public int TotalLoggedMinutes { get; set; }
        public int TotalEstimatedHours { get; set; }
        public int TotalEstimatedMinutes { get; set; }

        public int EstimatedDays { get; set; }
        public int EstimatedHours { get; set; }
        public int EstimatedMinutes { get; set; }
        public int LoggedDays { get; set; }
        public int LoggedHours { get; set; }
        public int LoggedMinutes { get; set; }
    }
}
