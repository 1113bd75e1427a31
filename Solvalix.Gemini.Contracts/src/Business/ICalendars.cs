using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Working-day calendars of the service agreements; id 0 is the built-in default calendar.
    /// </summary>
    public interface ICalendars : IBusiness<WorkingDayCalendar, UserContext>
    {
    }
}
