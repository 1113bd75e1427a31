using System;
using System.Text.RegularExpressions;

namespace Solvalix.Gemini.Apps
{
    /// <summary>
    /// Reads an item's repeat rule, the text the edit form stores: "every {n} days|weeks|months",
    /// then "on {weekday}" for weeks or "on {day number}" for months, then an optional bracket
    /// with "weekdays" and "max {count}", for example "every 2 weeks on monday (max 5)". An empty
    /// or unreadable rule reads as no repeat: interval 0, no day and no maximum.
    /// </summary>
    public class RepeatParser
    {
        private static readonly Regex Rule = new Regex(
            @"^\s*every\s+(?<interval>\d+)\s+(?<unit>days?|weeks?|months?)(\s+on\s+(?<on>\w+))?\s*(\((?<options>[^)]*)\))?",
            RegexOptions.IgnoreCase);

        private static readonly Regex Maximum = new Regex(@"max\s+(?<max>\d+)", RegexOptions.IgnoreCase);

        public RepeatParser(string rule)
        {
            On = -1;

            if (string.IsNullOrWhiteSpace(rule))
            {
                return;
            }

            Match match = Rule.Match(rule);

            if (!match.Success)
            {
                return;
            }

            Interval = int.Parse(match.Groups["interval"].Value);

            string unit = match.Groups["unit"].Value.ToLowerInvariant();
            Weekly = unit.StartsWith("week");
            Monthly = unit.StartsWith("month");

            if (match.Groups["on"].Success)
            {
                string on = match.Groups["on"].Value;
                int number;
                DayOfWeek day;

                // Weeks name a day (Sunday is 0), months give the day of the month.
                if (Weekly && Enum.TryParse(on, true, out day))
                {
                    On = (int)day;
                }
                else if (Monthly && int.TryParse(on, out number))
                {
                    On = number;
                }
            }

            if (match.Groups["options"].Success)
            {
                string options = match.Groups["options"].Value;

                OnlyWeekdays = options.IndexOf("weekdays", StringComparison.OrdinalIgnoreCase) >= 0;

                Match max = Maximum.Match(options);

                if (max.Success)
                {
                    MaximumRepeats = int.Parse(max.Groups["max"].Value);
                }
            }
        }

        /// <summary>
        /// How many days, weeks or months lie between two repeats; 0 when the item does not repeat.
        /// </summary>
        public int Interval { get; private set; }

        public bool Weekly { get; private set; }

        public bool Monthly { get; private set; }

        /// <summary>
        /// The weekday (Sunday 0) of a weekly rule or the day of a monthly rule; -1 when none is set.
        /// </summary>
        public int On { get; private set; }

        /// <summary>
        /// 0 when the rule sets no maximum.
        /// </summary>
        public int MaximumRepeats { get; private set; }

        public bool OnlyWeekdays { get; private set; }
    }
}
