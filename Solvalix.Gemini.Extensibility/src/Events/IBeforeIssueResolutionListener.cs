/*
 * Declares create, update and delete hooks for issue resolutions; each takes
 * IssueResolutionEventArgs and must return an IssueResolution value.
 */
using Solvalix.Gemini.Commons.Meta;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeIssueResolutionListener : IGeminiListener
    {
        IssueResolution BeforeIssueResolutionCreated(IssueResolutionEventArgs args);

        IssueResolution BeforeIssueResolutionUpdated(IssueResolutionEventArgs args);

        IssueResolution BeforeIssueResolutionDeleted(IssueResolutionEventArgs args);
    }
}
