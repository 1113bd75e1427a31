/*
 * One interval of a version's burndown chart. It holds open and created totals as issue counts,
 * points, or estimated and logged hours and minutes. CountType selects which set OpenCount and
 * CreatedCount read. Category labels the interval by its end date.
 */
using System;
using System.Xml.Serialization;
using Solvalix.Foundation.Commons.Entity;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable, XmlInclude(typeof(VersionBurndown))]
    public class VersionBurndown : Base
    {
        public VersionBurndown()
        {
            CountType = CountTypes.Issues;
        }

        public int VersionId { get; set; }
        public Version Version { get; set; }
        public CountTypes CountType { get; set; }

        /// <summary>
        /// Null for intervals that start after today. For Issues and Points, the created total is
        /// subtracted from the open total, and the result can be negative.
        /// </summary>
        public int? OpenCount
        {
            get
            {
                if (StartInterval <= DateTime.Today)
                {
                    switch (CountType)
                    {
                        case CountTypes.Issues:
                            {
                                return OpenIssues - CreatedIssues;
                            }
                        case CountTypes.Time:
                            {
                                // Minutes are converted to whole hours with halves rounded up, so
                                // 3h 30m gives 4 and 3h 29m gives 3. The result is the estimate
                                // minus logged time minus CreatedCount, floored at 0. For example,
                                // 10h estimated, 2h 30m logged and 3h created give 10 - 3 - 3 = 4.
                                int openEstimatedHours = OpenEstimatedHours + (int)Math.Round(OpenEstimatedMinutes / 60d, MidpointRounding.AwayFromZero);
                                int openLoggedHours = OpenLoggedHours + (int)Math.Round(OpenLoggedMinutes / 60d, MidpointRounding.AwayFromZero);
                                int open = openEstimatedHours - openLoggedHours - CreatedCount;
                                return open < 0 ? 0 : open;
                           }
                        case CountTypes.Points:
                            {
                                return OpenPoints - CreatedPoints;
                            }
                    }
                }
                // Also returned when CountType holds a value outside the three handled cases.
                return null;
            }
        }

        /// <summary>
        /// The created total in the unit chosen by CountType. Time uses the created estimate in
        /// whole hours with the same half-up minute rounding. An unhandled CountType gives 0.
        /// </summary>
        public int CreatedCount
        {
            get
            {
                switch (CountType)
                {
                    case CountTypes.Issues:
                        {
                            return CreatedIssues;
                        }
                    case CountTypes.Time:
                        {
                            int estimatedHours = CreatedEstimatedHours + (int)Math.Round(CreatedEstimatedMinutes / 60d, MidpointRounding.AwayFromZero);
                            return estimatedHours;
                        }
                    case CountTypes.Points:
                        {
                            return CreatedPoints;
                        }
                }
                return 0;
            }
        }

        public int OpenIssues { get; set; }
        public int CreatedIssues { get; set; }

        public int OpenPoints { get; set; }
        public int CreatedPoints { get; set; }

        public int OpenEstimatedHours { get; set; }
        public int OpenEstimatedMinutes { get; set; }
        public int OpenLoggedHours { get; set; }
        public int OpenLoggedMinutes { get; set; }

        public int CreatedEstimatedHours { get; set; }
        public int CreatedEstimatedMinutes { get; set; }
        public int CreatedLoggedHours { get; set; }
        public int CreatedLoggedMinutes { get; set; }

        public DateTime StartInterval { get; set; }
        public DateTime EndInterval { get; set; }
        public double Ideal { get; set; }

        /// <summary>
        /// The interval's end date in the current culture's short date format.
        /// </summary>
        public string Category { get { return EndInterval.ToShortDateString(); } }
    }
}
