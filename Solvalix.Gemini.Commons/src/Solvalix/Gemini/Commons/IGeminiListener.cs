/*
 * Declares callback contracts that let components react to issue, user and project-resource
 * events, each receiving its own event-args type. All three listener interfaces extend
 * IGeminiListener, so every listener also carries a settable Description. Two enums name where an
 * issue came from and what kind of reply, if any, goes back to its originator.
 */
using System;

namespace SolvaLix.Gemini.Commons
{
    public interface IGeminiListener
    {
        String Description { get; set; }
    }

    public enum IssueOriginatorType
    {
        Gemini,
        Email,
        Url
    }

    public enum IssueOriginatorReply
    {
        None,
        Acknowledge,
        Notify
    }

    public interface IIssueListener : IGeminiListener
    {
        /// <summary>
        /// An implementer must provide all eleven methods, even for events it ignores, and each one
        /// receives the same IssueEventArgs type.
        /// </summary>
        void IssueCreated(IssueEventArgs args);
        void IssueUpdated(IssueEventArgs args);
        void IssueDeleted(IssueEventArgs args);
        void IssueCommented(IssueEventArgs args);
        void IssueStatusChange(IssueEventArgs args);
        void IssueResolutionChange(IssueEventArgs args);
        void IssueProgressUpdate(IssueEventArgs args);
        void IssueAssigned(IssueEventArgs args);
        void IssueClosed(IssueEventArgs args);
        void IssueResolved(IssueEventArgs args);
        void IssueWatcherAdded(IssueEventArgs args);
    }

    public interface IUserListener : IGeminiListener
    {
        void UserCreated(UserEventArgs args);
        void UserDeleted(UserEventArgs args);
    }

    public interface IProjectResourceListener : IGeminiListener
    {
        void ProjectResourceAdded(ProjectResourceEventArgs args);
        void ProjectResourceRemoved(ProjectResourceEventArgs args);
    }
}
