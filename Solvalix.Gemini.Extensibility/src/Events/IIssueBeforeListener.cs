using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// Implement this interface if you require notificaiton of when Issues are created, updated or deleted.
    /// All methods must be implemented even if empty.
    /// </summary>
    public interface IIssueBeforeListener : IGeminiListener
    {
        /// <summary>
        /// issue about to be created
        /// </summary>
        Issue BeforeCreate(IssueEventArgs args);
        /// <summary>
        /// The issue returned is the one carried forward, so an add-on can change it before it is
        /// stored.
        /// </summary>
        Issue BeforeUpdate(IssueEventArgs args);
        /// <summary>
        /// Called before an issue is deleted; the returned issue is what the delete goes on with.
        /// </summary>
        Issue BeforeDelete(IssueEventArgs args);
        /// <summary>
        /// a new comment is about to be added to an Issue
        /// </summary>
        IssueComment BeforeComment(IssueCommentEventArgs args);
        /// <summary>
        /// Called before the status of an issue changes.
        /// </summary>
        Issue BeforeStatusChange(IssueEventArgs args);
        Issue BeforeResolutionChange(IssueEventArgs args);
        /// <summary>
        /// Called before an issue is assigned.
        /// </summary>
        Issue BeforeAssign(IssueEventArgs args);
        Issue BeforeClose(IssueEventArgs args);
        Issue BeforeWatcherAdd(IssueEventArgs args);
        /// <summary>
        /// The Full variants work on the whole issue as a DTO rather than the bare issue entity.
        /// </summary>
        IssueDto BeforeCreateFull(IssueDtoEventArgs args);
        IssueDto BeforeUpdateFull(IssueDtoEventArgs args);
        /// <summary>
        /// Called before an issue is copied, with the issue as a DTO.
        /// </summary>
        IssueDto BeforeIssueCopy(IssueDtoEventArgs args);
        /// <summary>
        /// Despite having no Before or After prefix, this sits on the before-listener and returns a
        /// DTO like the other hooks here.
        /// </summary>
        IssueDto CopyIssueComplete(IssueDtoEventArgs args);
    }
}
