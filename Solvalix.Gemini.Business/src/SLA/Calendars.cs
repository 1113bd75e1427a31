/*
 * Serves working-day calendars for SLA use. Get(0) builds an unsaved Monday–Friday default, other
 * ids are read from the repository, and GetAll appends that default to the stored list. Each
 * calendar returned by GetAll, and each stored one from Get, gets CombinedNonWorkingDays filled
 * for a window from three months before today to six months after. That list merges the days that
 * fall outside WorkingDays with the calendar's own NonWorkingDays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Business.SLA
{
    public class Calendars : BaseBusiness<WorkingDayCalendar, ISlaCalendarRepository, UserContext>, ICalendars
    {
        public Calendars(ISlaCalendarRepository repository, UserContext context)
            : base(repository, context)
        { }

        public override WorkingDayCalendar Get(int id)
        {
            // Id 0 means the built-in default. It is built fresh on each call, never read from the
            // repository, and returned before its combined non-working days are computed.
            if (id == 0)
            {
                return new WorkingDayCalendar
                          {
                              Name = "Default Calendar",
                              Description = "Default behaviour in Gemini - create your own calendar to set alternative working days",
                              WorkingDays = new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday }
                          };
            }
            var data = Repository.Get(id);
            if (data != null)
                data.CombinedNonWorkingDays = GetNonWorkingDates(data);

            return data;
        }

        public override List<WorkingDayCalendar> GetAll()
        {
            var data = base.GetAll();
            // The default goes last, after all stored calendars, and gets its combined dates only
            // in the step below.
            data.Add(Get(0));

            data.ForEach(c => c.CombinedNonWorkingDays = GetNonWorkingDates(c));
            return data;
        }

        private IList<DateTime> GetNonWorkingDates(WorkingDayCalendar calendar)
        {
            var toDate = DateTime.Today.AddMonths(6);
            var fromDate = DateTime.Today.AddMonths(-3);

            // Every day in the window whose weekday is missing from WorkingDays; with the default
            // Monday–Friday list this is each Saturday and Sunday.
            var defaultNonWorkingDays = GetDaysBetween(fromDate, toDate).Where(d => !calendar.WorkingDays.Contains(d.DayOfWeek)).ToList();

            // Custom dates outside the window are dropped; both ends are inclusive here.
            var calendarNonWorkingDays = calendar.NonWorkingDays.Where(d => d >= fromDate && d <= toDate);

            // Union removes duplicates, so a custom holiday that falls on a weekend appears only
            // once.
            return defaultNonWorkingDays.Union(calendarNonWorkingDays).ToList();
        }

        private IEnumerable<DateTime> GetDaysBetween(DateTime start, DateTime end)
        {
            // The end date is excluded. Days are generated from today minus three months up to,
            // but not including, today plus six months.
            for (DateTime i = start; i < end; i = i.AddDays(1))
            {
                yield return i;
            }
        }
    }
}
