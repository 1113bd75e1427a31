/*
 * Declares create, update and delete hooks for time types, each taking TimeTypeEventArgs and
 * returning a TimeType.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeTimeTypeListener : IGeminiListener
    {
        TimeType BeforeTimeTypeCreated(TimeTypeEventArgs args);

        TimeType BeforeTimeTypeUpdated(TimeTypeEventArgs args);

        TimeType BeforeTimeTypeDeleted(TimeTypeEventArgs args);
    }
}
