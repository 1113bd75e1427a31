/*
 * Reads and writes issue comments, mostly by forwarding to IIssueCommentRepository from the base
 * class. Attachments that belong to a comment come from a separate IIssueAttachmentRepository
 * supplied to the constructor. The lazy overloads return the repository's IEnumerable for one
 * issue, for one issue as of a given time, or for several issues.
 */
namespace Solvalix.Gemini.Business
{
    using Commons;
    using Commons.Entity;
    using Solvalix.Foundation.Business;
    using Solvalix.Gemini.Contracts.Business;
    using Solvalix.Gemini.Contracts.Data;
    using System;
    using System.Collections.Generic;

    public class IssueComments : BaseBusiness<IssueComment, IIssueCommentRepository, UserContext>, IIssueComments
    {
        /// <summary>
        /// This second repository is used only by GetAttachmentsLazy. Comment data itself goes
        /// through the base Repository.
        /// </summary>
        private IIssueAttachmentRepository _attachmentRepository;

        public IssueComments(IIssueCommentRepository repository, IIssueAttachmentRepository attachmentRepository, UserContext userContext)
            : base(repository, userContext)
        {
            _attachmentRepository = attachmentRepository;
        }

        public override IssueComment Create(IssueComment entity)
        {
            // Create and Update add nothing to the base behaviour and only call it.
            return base.Create(entity);
        }

        public override IssueComment Update(IssueComment entity)
        {
            return base.Update(entity);
        }

        public List<IssueComment> GetAll(int issueId)
        {
            return Repository.GetAll(issueId);
        }

        public IEnumerable<IssueComment> GetAllLazy(int issueId)
        {
            return Repository.GetAllLazy(issueId);
        }

        public IEnumerable<IssueComment> GetAllLazy(int issueId, DateTime asOf)
        {
            return Repository.GetAllLazy(issueId, asOf);
        }

        public IEnumerable<IssueComment> GetAllLazy(List<int> issueIds, DateTime? asOf)
        {
            return Repository.GetAllLazy(issueIds, asOf);
        }

        /// <summary>
        /// Fetches comments in the from-to window, optionally limited to one project when projectId
        /// has a value.
        /// </summary>
        public List<IssueComment> GetRecent(int? projectId, DateTime from, DateTime to)
        {
            return Repository.GetRecent(projectId, from, to);
        }

        public void RemoveCommenter(int userId)
        {
            // The repository removes this user as a commenter.
            Repository.RemoveCommenter(userId);
        }

        public int GetCount()
        {
            return Repository.GetCount();
        }

        public string GetRecentSQL()
        {
            // Returns the SQL text that the repository provides for the recent-comments query.
            return Repository.GetRecentSQL();
        }

        public IEnumerable<IssueAttachment> GetAttachmentsLazy(int issueId, int commentId)
        {
            // Attachments for one comment are fetched from the attachment repository using both
            // the issue id and the comment id.
            return _attachmentRepository.GetCommentAttachment(issueId, commentId);
        }
    }
}
