/*
 * Holds the raw figures for one burndown interval of a version and turns them into two counts.
 * CountType chooses the unit. With Issues, CreatedCount is the created-issue count and OpenCount
 * is open issues minus created issues. With Time, each count is estimated hours minus logged
 * hours, with minutes rounded to whole hours, and OpenCount also subtracts CreatedCount. Only the
 * Time branch clamps results at 0.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;

namespace SolvaLix.Gemini.Commons.Entity
{
	[XmlInclude(typeof(VersionBurndownEN))]
    [Serializable]
    public class VersionBurndownEN : BaseEN
    {
        public enum CountTypes { Issues, Time };
        /// <summary>
        /// Issues is the default, so the Time fields have no effect until CountType is switched.
        /// </summary>
        public VersionBurndownEN() { CountType = CountTypes.Issues;}

        public int VersionId { get; set; }
        public VersionEN Version { get; set; }
        public CountTypes CountType { get; set; }

        public int OpenCount
        {
            get
            {
                switch (CountType)
                {
                    case CountTypes.Issues:
                        // Not clamped, so more created than open issues gives a negative count.
                        return OpenIssues - CreatedIssues;
                    case CountTypes.Time:
                        // Math.Round uses banker's rounding, so 30 minutes gives 0 hours and 90
                        // gives 2. Example: an estimate of 10 h 30 min gives 10 + 0 = 10, and 4 h
                        // 45 min logged gives 4 + 1 = 5.
                        int open = OpenEstimatedHours + (int)Math.Round(OpenEstimatedMinutes / 60.0);
                        int instances = OpenLoggedHours + (int)Math.Round(OpenLoggedMinutes / 60.0);
                        // CreatedCount is read through its own Time branch. With CreatedCount 2,
                        // the example above gives 10 − 5 − 2 = 3.
                        int avg = open - instances - CreatedCount;
                        if (avg < 0)
                        {
                            return 0;
                        }
                        return avg;
                }
                // Reached only for a CountType value outside the two named members, such as one
                // cast from an integer.
                return 0;
            }
        }
        public int CreatedCount
        {
            get
            {
                switch (CountType)
                {
                    case CountTypes.Issues:
                        return CreatedIssues;
                    case CountTypes.Time:
                        // Uses the same rounding, so created minutes of 150 add 2 hours, not 3.
                        int created = CreatedEstimatedHours + (int)Math.Round(CreatedEstimatedMinutes / 60.0);
                        int attempted = CreatedLoggedHours + (int)Math.Round(CreatedLoggedMinutes / 60.0);
                        int avg = created - attempted;
                        if (avg < 0)
                        {
                            return 0;
                        }
                        return avg;
                }
                return 0;
            }
        }

        public int OpenIssues { get; set; }
        public int CreatedIssues { get; set; }
        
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
    }
}
