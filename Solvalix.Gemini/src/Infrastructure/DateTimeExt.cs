/*
 * DateTime extensions that snap a value to day, week or month boundaries, number weeks, count
 * weeks or months between two dates, format year/month text, and list the days, weeks or months
 * from one date to another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure
{
    public static class DateTimeExt
    {
        public static DateTime Date(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
        }

        public static DateTime StartOfDay(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
        }

        public static DateTime Midday(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 12, 0, 0);
        }

        public static DateTime EndOfDay(this DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
        }

        public static DateTime Time(this DateTime dt)
        {
            return new DateTime(1, 1, 1, dt.Hour, dt.Minute, dt.Second);
        }

        public static DateTime AddWeeks(this DateTime dt, int weeks)
        {
            return dt.AddDays(weeks * 7);
        }

        public static DateTime? AsNullable(this DateTime dt)
        {
            return new DateTime?(dt);
        }

        public static DateTime FirstDayOfWeek(this DateTime dt)
        {
            var fdow = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            // Walks back a day at a time to the current culture's first weekday, keeping the time
            // of day.
            while (dt.DayOfWeek != fdow)
                dt = dt.AddDays(-1);
            return dt;
        }

        public static DateTime LastDayOfWeek(this DateTime dt)
        {
            var ldow = FirstDayOfWeek(dt).AddDays(6);
            return ldow;
        }

        public static DateTime FirstDayOfMonth(this DateTime dt)
        {
            var fdom = dt.AddDays(-dt.Day + 1);
            return fdom;
        }

        public static DateTime LastDayOfMonth(this DateTime dt)
        {
            // Goes to the 1st, forward a month, then back a day: the 20th of a 31-day month gives
            // the 31st, with the time kept.
            var ldom = dt.AddDays(-dt.Day + 1).AddMonths(1).AddDays(-1);
            return ldom;
        }

        public static int Week(this DateTime dt)
        {
            var ci = CultureInfo.InvariantCulture;
            var cal = ci.Calendar;
            var cwr = CalendarWeekRule.FirstFourDayWeek;
            var dow = DayOfWeek.Monday;
            var week = cal.GetWeekOfYear(dt, cwr, dow);

            // A result of 53 stands only if the date a week later is in week 1; otherwise this day
            // is reported as week 1.
            if (week.Equals(53))
            {
                if (!(cal.GetWeekOfYear(dt.AddWeeks(1), cwr, dow).Equals(1)))
                    week = 1;
            }
            return week;
        }

        public static int TotalWeeks(this DateTime start, DateTime end)
        {
            // Counts days from end to start, with a part week counting as a whole one: 10 days
            // gives 2, and 14 gives 2.
            var weeks = new TimeSpan(start.Ticks - end.Ticks).Days;
            if (((weeks % 7) != 0))
                return ((weeks / 7) + 1);
            else
                return (weeks / 7);
        }

        public static int TotalMonths(this DateTime start, DateTime end)
        {
            // An inclusive month count that ignores days: March back to January of the same year
            // gives 3.
            return (start.Year * 12 + start.Month) - (end.Year * 12 + end.Month) + 1;
        }

        public static string LongYearMonth(this DateTime dt)
        {
            return dt.Year + "/" + dt.Month.ToString().PadLeft(2, '0');
        }

        public static string ShortYearMonth(this DateTime dt)
        {
            // Uses the year string's third and fourth characters, so it needs a four-digit year.
            return dt.Year.ToString().Substring(2, 2) + "/" + dt.Month.ToString().PadLeft(2, '0');
        }
        /// <summary>
		/// Returns collection of days between two dates
		/// </summary>
		public static IEnumerable<DateTime> GetDaysBetween(this DateTime dt, System.DateTime that)
        {
            // The end day is left out: Monday midnight to Thursday midnight yields Monday to
            // Wednesday. A that earlier than dt makes Enumerable.Range throw.
            var daysInBetween = Enumerable.Range(0, new TimeSpan(that.Ticks - dt.Ticks).Days);
            return daysInBetween.Select(p => dt.Date.AddDays(p));
        }

        public static IEnumerable<DateTime> GetWeeksBetween(this DateTime dt, System.DateTime that)
        {
            // The arguments are swapped so TotalWeeks counts from dt up to that, rounding up.
            var daysInBetween = Enumerable.Range(0, that.TotalWeeks(dt));
            return daysInBetween.Select(p => dt.Date.AddWeeks(p));
        }
        public static IEnumerable<DateTime> GetMonthsBetween(this DateTime dt, System.DateTime that)
        {
            // January to March gives three dates, each being dt's midnight moved on by whole
            // months.
            var daysInBetween = Enumerable.Range(0, that.TotalMonths(dt));
            return daysInBetween.Select(p => dt.Date.AddMonths(p));
        }
    }
}
