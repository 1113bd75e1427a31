/*
 * Stores working-day calendar records through the generic base repository unchanged, apart from an
 * EvictRelated override that does nothing.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Data.System
{
    public class SlaCalendarRepository : Repository<WorkingDayCalendar, UserContext>, ISlaCalendarRepository
    {
        protected override void EvictRelated(WorkingDayCalendar entity)
        {
        }
    }
}
