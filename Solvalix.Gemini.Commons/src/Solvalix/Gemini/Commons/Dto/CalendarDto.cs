/*
 * Wraps a working-day calendar entity for transfer, reading its id, name and non-working days
 * through to it. Calendars are ordered by name through one typed Compare, which the other comparer
 * and comparable members all call.
 */
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity.SLA;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class CalendarDto : BaseDto, IComparer<CalendarDto>, IComparer, IComparable<CalendarDto>, IComparable
    {
        /// <summary>
        /// Typed view over base.Entity; the cast throws if the stored entity is not a
        /// WorkingDayCalendar.
        /// </summary>
        [JsonProperty("BaseEntity")]
        public new WorkingDayCalendar Entity { get => (WorkingDayCalendar)base.Entity; set => base.Entity = value; }

        public List<DateTime> NonWorkingDays => Entity.NonWorkingDays;

        public CalendarDto(WorkingDayCalendar workingDayCalendar)
        {
            Entity = workingDayCalendar;
        }

        public CalendarDto() : this(new WorkingDayCalendar())
        {

        }

        // Properties
        public int Id => Entity.Id;
        public string Name => Entity.Name;

        // Methods
        public int Compare(CalendarDto x, CalendarDto y)
        {
            // Nulls sort last: a null x gives 1 and a null y gives -1. Otherwise x's name must be
            // non-null, and names compare culture-sensitively.
            if (x == null)
                return 1;

            if (y == null)
                return -1;

            return x.Entity.Name.CompareTo(y.Entity.Name);
        }

        public int Compare(object x, object y)
        {
            return Compare(x as CalendarDto, y as CalendarDto);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as CalendarDto);
        }

        public int CompareTo(CalendarDto other)
        {
            return Compare(this, other);
        }
    }
}
