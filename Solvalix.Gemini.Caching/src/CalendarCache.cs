/*
 * Caches WorkingDayCalendar entities loaded through ICalendars with the base read-through logic;
 * the only addition is the "CAL_" prefix, so the full list lives under "CAL_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Caching
{
    public class CalendarCache : BaseCache<WorkingDayCalendar, ICalendars>, ICalendarCache
    {
        public CalendarCache(ICacheManager cacheManager, ICalendars business)
            : base(cacheManager, business)
        {
        }

        public override string CacheKey
        {
            get { return "CAL_"; }
        }
    }
}
