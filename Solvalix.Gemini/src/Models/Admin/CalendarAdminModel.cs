/*
 * Carries the calendars, SLAs and the full set of weekdays that the calendar admin page renders.
 */
namespace Solvalix.Gemini.Models.Admin
{
    using Solvalix.Gemini.Commons.Dto;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class CalendarAdminModel : BaseAdminModel
    {
        public List<CalendarDto> Calendars { get; set; }
        public List<SlaDataDto> SLAs { get; set; }

        public List<DayOfWeek> DaysOfWeek
        {
            get
            {
                // Rebuilt on every read; Enum.GetValues orders by value, so Sunday comes first.
                Array values = Enum.GetValues(typeof(DayOfWeek));
                return values.Cast<DayOfWeek>().ToList();
            }
        }
    }
}
