using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// Implement this interface if you require notificaiton of when Issues are created, updated or deleted.
    /// All methods must be implemented even if empty.
    /// </summary>
    public interface IIssueAfterListener : IGeminiListener
    {
        /// <summary>
        /// newly created issue
        /// </summary>
        void AfterCreate(IssueEventArgs args);
        /// <summary>
        /// Called once an issue has been updated; nothing is returned, so the change cannot be
        /// undone here.
        /// </summary>
        void AfterUpdate(IssueEventArgs args);
        /// <summary>
        /// Called once an issue has been deleted.
        /// </summary>
        void AfterDelete(IssueEventArgs args);
        /// <summary>
        /// a new comment has been added to an Issue
        /// </summary>
        void AfterComment(IssueCommentEventArgs args);
        /// <summary>
        /// Called after the status of an issue changed.
        /// </summary>
        void AfterStatusChange(IssueEventArgs args);
        /// <summary>
        /// Called after the resolution of an issue changed.
        /// </summary>
        void AfterResolutionChange(IssueEventArgs args);
        void AfterAssign(IssueEventArgs args);
        /// <summary>
        /// Called after an issue was closed.
        /// </summary>
        void AfterClose(IssueEventArgs args);
        void AfterWatcherAdd(IssueEventArgs args);
        /// <summary>
        /// The Full variants carry the whole issue as a DTO rather than the bare issue entity.
        /// </summary>
        void AfterCreateFull(IssueDtoEventArgs args);
        void AfterUpdateFull(IssueDtoEventArgs args);
        /// <summary>
        /// Called after an issue was copied, with the copy as a DTO.
        /// </summary>
        void AfterIssueCopy(IssueDtoEventArgs args);
    }
}
