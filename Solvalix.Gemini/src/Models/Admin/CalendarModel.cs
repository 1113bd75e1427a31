/*
 * Pairs a working-day calendar with a path string for an admin view.
 */
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Models.Admin
{
    public class CalendarModel
    {

        public WorkingDayCalendar WorkingDayCalendar { get; set; }

        public string Path { get; set; }
    }
}
