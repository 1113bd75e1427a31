/*
 * Converts times for display: Quartz cron strings to a five-field form, minutes to hour-and-minute
 * text or working days, and multi-line schedule summaries to an English sentence. Working-day
 * length is read from GeminiApp.Config.TimeInWorkingDay as hours:minutes.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Web;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class TimeHelper
    {
        public static string QuartzToJqueryCron(string cron)
        {
            if (cron.IsEmpty())
                return string.Empty;

            // More than five fields means a leading seconds field; dropping two characters expects
            // it to be one digit plus a space, so '0 30 9 ? * MON' becomes '30 9 * * MON'.
            if (cron.Split(' ').Length > 5)
                cron = cron.Remove(0, 2).Replace("?", "*");

            return cron.Trim();
        }

        public static string FormatMinutes(int minutes)
        {
            var hourAbbreviation = "h";
            var minuteAbbreviation = "m";

            var time = GetHoursMinutes(0, minutes);

            return string.Format("{0}{1} {2}{3}", time[0], hourAbbreviation, time[1], minuteAbbreviation);
        }

        private static int[] GetHoursMinutes(int hours, int minutes)
        {
            var time = new int[2];
            // Integer division truncates toward zero, so 135 gives 2h 15m and -75 gives -1h -15m.
            var extraHours = minutes / 60;
            hours += extraHours;
            minutes -= extraHours * 60;

            time[0] = hours;
            time[1] = minutes;

            return time;
        }

        public static double GetNumberOfDays(int minutes)
        {
            var workingDayHoursMinutes = GetWorkingDayHoursMinutes();
            // With the default 7:30 a day is 450 minutes, so 900 minutes is 2.0 days; a configured
            // 0:00 yields infinity or NaN.
            return Convert.ToDouble(minutes) / ((workingDayHoursMinutes[0] * 60) + workingDayHoursMinutes[1]);
        }

        private static int[] GetWorkingDayHoursMinutes()
        {
            var workingTime = new int[2];
            var workHoursMinutes = GeminiApp.Config.TimeInWorkingDay;

            var workingDayHours = 7;
            var workingDayMinutes = 30;

            var time = workHoursMinutes.Split(':');
            if (time != null && time.Length == 2)
            {
                try
                {
                    // If the hours parse but the minutes fail, the parsed hours stay paired with
                    // the default 30 minutes.
                    workingDayHours = int.Parse(time[0]);
                    workingDayMinutes = int.Parse(time[1]);
                }
                catch { }
            }

            workingTime[0] = workingDayHours;
            workingTime[1] = workingDayMinutes;

            return workingTime;
        }

        public static string AddOrdinal(int num)
        {
            // Endings 11 to 13 take 'th' before the last-digit check, so 112 gives 112th while 102
            // gives 102nd.
            var lastTwoDigits = num % 100;
            switch (lastTwoDigits)
            {
                case 11:
                case 12:
                case 13: return num + "th";
            }

            switch (num % 10)
            {
                case 1: return num + "st";
                case 2: return num + "nd";
                case 3: return num + "rd";
                default: return num + "th";
            }
        }

        public static string GetFormattedQuartzSummary(string quartzExpressionSummary)
        {
            var splitted = quartzExpressionSummary.Replace("\n", "#").Split('#');

            if (splitted.Length < 10)
                return quartzExpressionSummary;

            // Split entries 1, 2, 3 and 5 must hold the labels minutes:, hours:, daysOfMonth: and
            // daysOfWeek:, or Remove throws; each Remove length is its label's length.
            var hour = splitted[2].Remove(splitted[2].IndexOf("hours:"), 6).Trim();
            if (hour.Length == 1)
                hour = "0" + hour;
            var minute = splitted[1].Remove(splitted[1].IndexOf("minutes:"), 8).Trim();
            if (minute.Length == 1)
                minute = "0" + minute;
            var dayOfWeek = splitted[5].Remove(splitted[5].IndexOf("daysOfWeek:"), 11).Trim();
            var day = splitted[3].Remove(splitted[3].IndexOf("daysOfMonth:"), 12).Trim();

            // Checks run in order: wildcard hour means hourly, wildcard day of month daily, '?'
            // weekly with day 1 as Sunday, else monthly, so day 15, hour 9, minute 5 gives 'Every
            // month on the 15th at 09:05'.
            if (splitted[2].Contains("*"))
                return string.Format("Every hour {0} minutes past the hour", minute);

            if (splitted[3].Contains("*"))
                return string.Format("Every day at {0}:{1}", hour, minute);

            if (splitted[3].Contains("?"))
                return string.Format("Every week on {0} at {1}:{2}", ((DayOfWeek)(dayOfWeek.ToInt() - 1)).ToString(), hour, minute);

            return string.Format("Every month on the {0} at {1}:{2}", AddOrdinal(day.ToInt()), hour, minute);
        }
    }
}
