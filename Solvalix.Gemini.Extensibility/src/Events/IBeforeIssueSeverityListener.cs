/*
 * Declares three hooks named for issue severity creation, update and deletion, each mapping
 * IssueSeverityEventArgs to an IssueSeverity.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeIssueSeverityListener : IGeminiListener
    {
        IssueSeverity BeforeIssueSeverityCreated(IssueSeverityEventArgs args);

        IssueSeverity BeforeIssueSeverityUpdated(IssueSeverityEventArgs args);

        IssueSeverity BeforeIssueSeverityDeleted(IssueSeverityEventArgs args);
    }
}
