/*
 * Declares create, update and delete hooks for issue types, each taking IssueTypeEventArgs and
 * returning an IssueType.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeIssueTypeListener : IGeminiListener
    {
        IssueType BeforeIssueTypeCreated(IssueTypeEventArgs args);

        IssueType BeforeIssueTypeUpdated(IssueTypeEventArgs args);

        IssueType BeforeIssueTypeDeleted(IssueTypeEventArgs args);
    }
}
