using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// ISlaCalendarRepository Basic Repository Definition
    /// </summary>
    public interface ISlaCalendarRepository : IRepository<WorkingDayCalendar, UserContext>
    {
    }
}
