/*
 * Declares three hooks named for issue priority creation, update and deletion, each mapping
 * IssuePriorityEventArgs to an IssuePriority.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeIssuePriorityListener : IGeminiListener
    {
        IssuePriority BeforeIssuePriorityCreated(IssuePriorityEventArgs args);

        IssuePriority BeforeIssuePriorityUpdated(IssuePriorityEventArgs args);

        IssuePriority BeforeIssuePriorityDeleted(IssuePriorityEventArgs args);
    }
}
