/*
 * Date and time arithmetic for SLA timing. It counts working minutes between two moments under a
 * daily working window and a list of non-working days. It also splits "H:MM" strings and minute
 * totals into parts, and tests whether the present moment lies inside an SLA's working hours in
 * its time zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class DateHelper
    {
        /// <summary>
        /// Calculate business minutes between two dates with business hours/days and non working days
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="startHour"></param>
        /// <param name="startMinute"></param>
        /// <param name="endHour"></param>
        /// <param name="endMinute"></param>
        /// <param name="is24x7"></param>
        /// <param name="nonWorkingDays"></param>
        /// <returns></returns>
        public static int BusinessMinutesBetween(DateTime from, DateTime to, int startHour, int startMinute, int endHour, int endMinute, bool is24x7, params DateTime[] nonWorkingDays)
        {
            var first = from.Date;
            var last = to.Date;

            // A from on a later calendar day than to throws; a later time on the same day returns
            // 0, because the loop never runs.
            if (first > last)
                throw new ArgumentException("Incorrect last day " + last);

            var current = from;

            DateTime startDay;

            if (!is24x7)
                startDay = from.Date.AddHours(startHour).AddMinutes(startMinute);
            else
                startDay = from.Date;

            DateTime endDay;

            if (!is24x7)
                endDay = from.Date.AddHours(endHour).AddMinutes(endMinute);
            else
                endDay = from.Date.AddDays(1).AddSeconds(-1);

            // For 24x7 the window becomes 00:00 to 24:00, so a full day counts 1440 minutes.
            if (is24x7)
            {
                startHour = 0;
                startMinute = 0;

                endHour = 24;
                endMinute = 0;
            }
            else
            {
                if (startHour == endHour && startMinute == endMinute)
                    throw new ArgumentException("Start and End SLA times cannot be the same when not 24x7 SLA");
                // The working window cannot cross midnight: the end must come later on the same
                // day.
                if (endHour < startHour || ((startHour == endHour) && (endMinute <= startMinute)))
                    throw new ArgumentException("End SLA times must be after the Start times");
            }

            int workMinutes = 0;


            // Each pass handles one day. The first day counts from from, moved up to the window
            // start, until to or the window end; the last day counts from the window start to to;
            // days in between count the whole window. Only hours and minutes are used, so seconds
            // are ignored, and weekends count unless listed. For a 09:00 to 17:00 window, Monday
            // 16:00 to Tuesday 10:30 gives 60 + 90 = 150.
            while (current < to)
            {
                // Non-working days match only when they hold a bare date, since they are compared
                // with current.Date.
                if (!nonWorkingDays.Contains(current.Date))
                {
                    if (current.Date == first)
                    {
                        if (current < startDay)
                            current = startDay;

                        if (current >= startDay && current <= endDay)
                        {
                            if (to <= endDay)
                                workMinutes += Math.Max((to.Hour - current.Hour) * 60 + (to.Minute - current.Minute), 0);
                            else
                                workMinutes += Math.Max((endHour - current.Hour) * 60 + (endMinute - current.Minute), 0);
                        }
                    }
                    else if (current.Date == last)
                    {
                        if (to >= startDay && to <= endDay)
                            workMinutes += Math.Max((to.Hour - current.Hour) * 60 + (to.Minute - current.Minute), 0);
                        else if (to > endDay)
                            workMinutes += ((endHour - startHour) * 60 + (endMinute - startMinute));
                    }
                    else
                        workMinutes += ((endHour - startHour) * 60 + (endMinute - startMinute));
                }

                // Advance current to next day.
                current = current.Date.AddDays(1).AddHours(startHour).AddMinutes(startMinute);
                startDay = startDay.AddDays(1);
                endDay = endDay.AddDays(1);
            }

            return workMinutes;
        }

        /// <summary>
        /// Reads "H:MM" as minutes, taking exactly two characters after the colon: "8:30" gives
        /// 510, and an empty string gives 0.
        /// </summary>
        public static int GetMinutes(string hoursMinutes)
        {
            if (hoursMinutes.IsEmpty())
                return 0;

            var index = hoursMinutes.IndexOf(':');
            return hoursMinutes.Substring(0, index).ToInt() * 60 + hoursMinutes.Substring(index + 1, 2).ToInt(); //2 chars

        }

        /// <summary>
        /// Same parsing as GetMinutes, but returning {hours, minutes}; an empty string gives {0,
        /// 0}.
        /// </summary>
        public static int[] GetHourMinute(string hoursMinutes)
        {
            int[] times = new int[2];
            if (hoursMinutes.IsEmpty())
                return times; ;

            var index = hoursMinutes.IndexOf(':');
            times[0] = hoursMinutes.Substring(0, index).ToInt();
            times[1] = hoursMinutes.Substring(index + 1, 2).ToInt();//2 chars

            return times;
        }

        /// <summary>
        /// Splits a minute total into {days, hours, minutes} by integer division: 1500 gives {1, 1,
        /// 0}.
        /// </summary>
        public static int[] GetDaysHoursMinutes(int minutes)
        {
            var days = minutes / 60 / 24;

            minutes = minutes - (days * 60 * 24);
            var hours = minutes / 60;

            minutes = minutes - (hours * 60);
            return new int[] { days, hours, minutes };
        }

        public static bool IsInHours(SLAData sla, IList<DateTime> nonWorkingDays)
        {
            // Uses the SLA's own time zone, or the configured default when it has none.
            var timezone = sla.TimeZoneData ?? GeminiApp.Config.DefaultTimeZoneId;

            var time = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, timezone);

            if (sla.Is24x7)
                return !nonWorkingDays.Contains(time.Date);

            // Both bounds are inclusive to the minute: with a 09:00 to 17:30 window, 17:30 counts
            // as in hours and 17:31 does not.
            var start = time.Hour == sla.StartDayHour && time.Minute >= sla.StartDayMinute || time.Hour > sla.StartDayHour;
            var end = time.Hour == sla.EndDayHour && time.Minute <= sla.EndDayMinute || time.Hour < sla.EndDayHour;

            if (start && end && !nonWorkingDays.Contains(time.Date))
                return true;

            return false;
        }
    }
}
