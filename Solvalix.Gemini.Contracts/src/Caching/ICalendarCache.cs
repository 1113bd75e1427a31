/*
 * Cache of working-day calendars, on the shared base cache contract, disposable.
 */
using System;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Caching
{
    public interface ICalendarCache : IBaseCache<WorkingDayCalendar>, IDisposable
    {
    }
}
