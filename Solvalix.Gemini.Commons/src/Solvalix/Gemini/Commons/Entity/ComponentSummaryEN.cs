/*
 * Holds issue counts and release counts for one component, with open issues and the percentages
 * computed from the totals.
 */
using System;
using System.Xml.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ComponentSummaryEN))]
    public class ComponentSummaryEN : BaseEN
    {
        public int ComponentID { get; set; }

        public String ComponentName { get; set; }

        public int TotalIssues { get; set; }

        public int OpenIssues
        {
            get
            {
                // Derived from the two stored counts; the setter discards its value, so neither
                // serializers nor callers can set it.
                return TotalIssues - ClosedIssues;
            }
            set
            {
            }
        }

        public int ClosedIssues { get; set; }

        public ComponentEN Component { get; set; }

        public int AverageTimeToCloseInMinutes { get; set; }

        public int LastReleaseCount { get; set; }

        public int NextReleaseCount { get; set; }

        public int NextNextReleaseCount { get; set; }

        public int PercentageOpen
        {
            get
            {
                // A zero total returns 0 to avoid dividing by zero. Otherwise integer division
                // truncates: a total of 3 with 1 closed gives 200 / 3 = 66 open.
                if (TotalIssues == 0) return 0;
                return Convert.ToInt32((OpenIssues * 100) / TotalIssues);
            }
            set
            {
            }
        }

        public int PercentageClosed
        {
            get
            {
                if (TotalIssues == 0) return 0;
                // Truncates the same way, so a total of 3 with 1 closed gives 33, and the two
                // percentages can add up to less than 100.
                return Convert.ToInt32((ClosedIssues * 100) / TotalIssues);
            }
            set
            {
            }
        }
    }
}
