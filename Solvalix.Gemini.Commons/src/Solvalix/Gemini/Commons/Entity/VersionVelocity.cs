/*
 * Holds velocity figures for a version and reports one of them as TotalCount, chosen by CountType.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(VersionVelocity))]
    public class VersionVelocity : Base
    {
        /// <summary>
        /// Init everyting because triggers don't add these.
        /// </summary>
        public VersionVelocity()
        {
            this.CountType = CountTypes.Issues;
            this.TotalLoggedHours = 0;
            this.TotalLoggedMinutes = 0;
            this.ClosedIssues = 0;
        }

        public CountTypes CountType { get; set; }

        public int TotalLoggedHours { get; set; }
        public int TotalLoggedMinutes { get; set; }

        public int ClosedIssues { get; set; }

        /// <summary>
        /// The constructor does not set ClosedPoints, but as an int it still starts at 0.
        /// </summary>
        public int ClosedPoints { get; set; }

        public string Category { get; set; }

        public int SprintDuration { get; set; }

        public int TotalCount
        {
            get
            {
                // Time adds whole hours to minutes rounded to hours with Math.Round's default
                // round-to-even rule. For example, 3 h 90 min gives 3 + round(1.5) = 5, while 3 h
                // 30 min gives 3 + round(0.5) = 3. Any other CountType value returns 0.
                switch (CountType)
                {
                    case CountTypes.Issues:
                        return ClosedIssues;
                    case CountTypes.Time:
                        return TotalLoggedHours + (int)Math.Round((TotalLoggedMinutes / 60.0));
                    case CountTypes.Points:
                        return ClosedPoints;
                    default :
                        return 0;
                }
            }
        }
    }
}
