/*
 * Declares three hooks taking WorkingDayCalendarEventArgs; their names use the SLA prefix,
 * matching IBeforeSLAListener, and each returns SLAData.
 */
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeWorkingDayCalendarListener : IGeminiListener
    {
        SLAData BeforeSLACreated(WorkingDayCalendarEventArgs args);

        SLAData BeforeSLAUpdated(WorkingDayCalendarEventArgs args);

        SLAData BeforeSLADeleted(WorkingDayCalendarEventArgs args);
    }
}
