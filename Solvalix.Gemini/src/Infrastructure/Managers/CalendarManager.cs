/*
 * Converts working-day calendars to DTOs for the generic base manager and picks the calendar an
 * SLA should use. An SLA with a calendar id, or one not marked 24x7, reads its calendar from the
 * cache. A 24x7 SLA with no id gets a newly built calendar that lists all seven days.
 */
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class CalendarManager : BaseManager<WorkingDayCalendar, CalendarDto, ICalendars, ICalendarCache>
    {
        public CalendarManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.Calendars, cache.Calendars)
        {
        }

        public CalendarManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        protected override CalendarDto ConvertInternal(WorkingDayCalendar entity)
        {
            // A null entity maps to null rather than to an empty DTO.
            if (entity == null)
            {
                return null;
            }
            CalendarDto historyDto = new CalendarDto(entity);
            return historyDto;
        }

        /// <summary>
        /// Builds a new calendar and DTO on every call, so no instance is shared between callers.
        /// </summary>
        static public CalendarDto Get247Calendar()
        {
            return new CalendarDto(new WorkingDayCalendar() { WorkingDays = new List<DayOfWeek>() { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday } });
        }

        public WorkingDayCalendar Get(SLAData issueSla)
        {
            WorkingDayCalendar cal = null;
            // Example: CalendarId null with Is24x7 false still takes this branch, and
            // GetValueOrDefault asks the cache for id 0. CalendarId 5 with Is24x7 true also reads
            // calendar 5, because the id is tested first.
            if (issueSla.CalendarId > 0 || !issueSla.Is24x7)
            {
                cal = Cache.Calendars.Get(issueSla.CalendarId.GetValueOrDefault());
            }
            else if (issueSla.Is24x7)
            {
                cal = Get247Calendar().Entity;
            }
            return cal;
        }
    }
}
