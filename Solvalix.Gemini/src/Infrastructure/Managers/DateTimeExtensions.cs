/*
 * Helpers on DateTime that read a culture's first day of the week and count chosen weekdays in a
 * date range. The date value itself is ignored by both first-day methods; only the language code
 * matters.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Turns the DayOfWeek value, where Sunday is 0, into a 1 to 7 scale with Monday as 1 and
        /// Sunday as 7. For example "en-GB" gives Monday and returns 1, and "en-US" gives Sunday
        /// and returns 7.
        /// </summary>
        public static int GetFirstDayOfWeekSettingForSQL(this DateTime dt, string languageCode)
        {
            var sysDay = dt.GetFirstDayOfWeekSetting(languageCode);

            if (sysDay == DayOfWeek.Sunday)
            {
                return 7;
            }

            return (int)sysDay;
        }

        /// <summary>
        /// The first day of the week in the named culture (for example "en-US" gives Sunday,
        /// "en-GB" Monday); the current culture's when the name is empty or unknown.
        /// </summary>
        public static DayOfWeek GetFirstDayOfWeekSetting(this DateTime dt, string languageCode)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;

            if (!string.IsNullOrEmpty(languageCode))
            {
                try
                {
                    culture = CultureInfo.GetCultureInfo(languageCode);
                }
                catch (CultureNotFoundException)
                {
                }
            }

            return culture.DateTimeFormat.FirstDayOfWeek;
        }

        /// <summary>
        /// Counts the days from d through toDate, both ends included, whose DayOfWeek is in the
        /// list. Both ends go through ClearTime before the loop. For a Friday to the following
        /// Monday with Saturday and Sunday listed, it returns 2. If toDate is before d, or the list
        /// is empty, it returns 0.
        /// </summary>
        public static int GetNumberOfWeekends(this DateTime d, DateTime toDate, List<DayOfWeek> weekends)
        {
            DateTime fromDate = d.ClearTime();
            DateTime toDateClean = toDate.ClearTime();

            int ret = 0;

            for (; fromDate <= toDateClean; fromDate = fromDate.AddDays(1))
            {
                if (weekends.Contains(fromDate.DayOfWeek))
                {
                    ret++;
                }
            }

            return ret;
        }
    }
}
