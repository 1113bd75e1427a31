/*
 * One interval of burnup data for a version, reporting total and closed amounts in the unit chosen
 * by CountType: issue count, estimated time or points. TotalCount and ClosedCount pick the
 * matching raw fields on each read, and Category labels the interval by its end date.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(VersionBurnup))]
    public class VersionBurnup : Base
    {
        public VersionBurnup()
        {
            CountType = CountTypes.Issues;
        }

        public int VersionId { get; set; }
        public Version Version { get; set; }
        public CountTypes CountType { get; set; }

        public int TotalCount
        {
            get
            {
                switch (CountType)
                {
                    case CountTypes.Issues:
                        return TotalIssues;
                    case CountTypes.Time:
                        // Time is whole hours plus the minutes rounded to hours, using
                        // Math.Round's default banker's rounding. So 10 hours and 90 minutes give
                        // 12, while 30 minutes round to 0 and 150 minutes round to 2.
                        return (TotalEstimatedHours) + (int) (Math.Round((double)TotalEstimatedMinutes/60));
                    case CountTypes.Points:
                        return TotalPoints;
                    default:
                        return 0;
                }
            }
        }
        public int? ClosedCount
        {
            get
            {
                // Gives null for an interval starting after today, and also for a CountType not
                // matched below. StartInterval is compared with midnight today, so a start time
                // later today also gives null.
                if (StartInterval <= DateTime.Today)
                {
                    switch (CountType)
                    {
                        case CountTypes.Issues:
                            return ClosedIssues;
                        case CountTypes.Time:
                            return (ClosedEstimatedHours) + (int) Math.Round((double) ClosedEstimatedMinutes/60);
                        case CountTypes.Points:
                            return ClosedPoints;
                    }
                }
                return null;
            }
        }      
        public int TotalIssues { get; set; }
        public int ClosedIssues { get; set; }
        public int TotalPoints { get; set; }
        public int ClosedPoints { get; set; }
        public int TotalEstimatedHours { get; set; }
        public int TotalEstimatedMinutes { get; set; }
        public int? TotalLoggedHours { get; set; }
        public int TotalLoggedMinutes { get; set; }
        public int ClosedEstimatedHours { get; set; }
        public int ClosedEstimatedMinutes { get; set; }
        public int ClosedLoggedHours { get; set; }
        public int ClosedLoggedMinutes { get; set; }
        public DateTime StartInterval { get; set; }
        public DateTime EndInterval { get; set; }
        /// <summary>
        /// Formatted as a short date in the current culture's format.
        /// </summary>
        public string Category => EndInterval.ToShortDateString();

    }
}
