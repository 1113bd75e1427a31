/*
 * Declares three hooks for issue time tracking entries, named for creation, update and deletion,
 * each taking IssueTimeTrackingEventArgs and returning an IssueTimeTracking.
 */
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeIssueTimeTrackingListener : IGeminiListener
    {
        IssueTimeTracking BeforeIssueTimeTrackingCreated(IssueTimeTrackingEventArgs args);

        IssueTimeTracking BeforeIssueTimeTrackingUpdated(IssueTimeTrackingEventArgs args);

        IssueTimeTracking BeforeIssueTimeTrackingDeleted(IssueTimeTrackingEventArgs args);
    }
}
