/*
 * Declares three SLA hooks for creation, update and deletion, each mapping SLAEventArgs to
 * SLAData.
 */
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeSLAListener : IGeminiListener
    {
        SLAData BeforeSLACreated(SLAEventArgs args);

        SLAData BeforeSLAUpdated(SLAEventArgs args);

        SLAData BeforeSLADeleted(SLAEventArgs args);
    }
}
