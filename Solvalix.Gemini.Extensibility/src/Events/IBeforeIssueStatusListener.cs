/*
 * Declares create, update and delete hooks for issue statuses, each taking IssueStatusEventArgs
 * and returning an IssueStatus.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeIssueStatusListener : IGeminiListener
    {
        IssueStatus BeforeIssueStatusCreated(IssueStatusEventArgs args);

        IssueStatus BeforeIssueStatusUpdated(IssueStatusEventArgs args);

        IssueStatus BeforeIssueStatusDeleted(IssueStatusEventArgs args);
    }
}
