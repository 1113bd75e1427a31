/*
 * Reads and deletes issue attachment rows through the NHibernate session supplied by the base
 * repository. Each query projects the same nine columns (Id, ProjectId, IssueId, CommentId,
 * ContentLength, ContentType, Name, Created, Timestamp) and builds fresh IssueAttachment objects
 * from them with AliasToBean. A null CommentId marks an attachment on the issue itself, and a
 * non-null one marks an attachment on a comment. Eager methods run at once, and some of them pass
 * their list through Evict. The Lazy methods return NHibernate futures that run only when
 * enumerated. The asOf overloads delegate to the current-state queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.Model;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Meta;
using Solvalix.Gemini.Contracts;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Mapping;
using NHibernate;

namespace Solvalix.Gemini.Data.Issues
{
    /// <summary>
    /// Adds attachment queries that select by issue, by comment or by a set of issues to the
    /// generic repository, always in ascending Id order.
    /// </summary>
    public class IssueAttachmentRepository : Repository<IssueAttachment, UserContext>, IIssueAttachmentRepository
    {
        /// <summary>
        /// Used only inside the WithAlias lambdas, where NHibernate reads the expression to get a
        /// property name, so it is never assigned or dereferenced.
        /// </summary>
        private IssueAttachment _attach;

        public override List<IssueAttachment> GetAll()
        {
            // Sorts by Name descending, so "b.png" comes before "a.png".
            return FindAll(Order.Desc("Name"));
        }

        public void DeleteCommentAttachment(int commentId)
        {
            // The HQL binds commentId as an Int32 positional parameter. NHibernate loads each
            // matching attachment and deletes it, so a comment with no attachments removes
            // nothing. Only rows whose CommentId equals the argument are touched, and issue-level
            // attachments are never affected.
            Session.Delete("from Solvalix.Gemini.Commons.Entity.IssueAttachment i where i.CommentId= ?", commentId, NHibernate.NHibernateUtil.Int32);
            // Flushing sends the deletes to the database now rather than at the next flush or
            // commit.
            Session.Flush();
        } 
        
        /// <summary>
        /// Returns attachments that hang off any comment of the issue, excluding those whose
        /// CommentId is null. For issueId 12 with rows (Id 5, comment 3), (Id 2, comment 8) and (Id
        /// 4, no comment), the result is Ids 2 then 5.
        /// </summary>
        public List<IssueAttachment> GetCommentAttachment(int issueId)
        {
            List<IssueAttachment> attachments = ToList(Session.QueryOver<IssueAttachment>()
            .SelectList(list => list
                .Select(a => a.Id).WithAlias(() => _attach.Id)
                .Select(a => a.ProjectId).WithAlias(() => _attach.ProjectId)
                .Select(a => a.IssueId).WithAlias(() => _attach.IssueId)
                .Select(a => a.CommentId).WithAlias(() => _attach.CommentId)
                .Select(a => a.ContentLength).WithAlias(() => _attach.ContentLength)
                .Select(a => a.ContentType).WithAlias(() => _attach.ContentType)
                .Select(a => a.Name).WithAlias(() => _attach.Name)
                .Select(a => a.Created).WithAlias(() => _attach.Created)
                .Select(a => a.Timestamp).WithAlias(() => _attach.Timestamp)
            )
            .Where(a => a.IssueId == issueId && a.CommentId != null)
            .TransformUsing(Transformers.AliasToBean<IssueAttachment>())
            .OrderBy(a => a.Id).Asc()
            .List<IssueAttachment>());

            // Only these results and the issue-level list pass through Evict. The single-comment
            // overload returns its list without it.
            return Evict(attachments);
        }

        public List<IssueAttachment> GetCommentAttachment(int issueId, DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetCommentAttachment(issueId);
        }

        /// <summary>
        /// Narrows the comment query to one comment. The result holds attachments whose IssueId and
        /// CommentId both match, and it is empty when the comment belongs to another issue.
        /// </summary>
        public List<IssueAttachment> GetCommentAttachment(int issueId, int commentId)
        {
            return ToList(Session.QueryOver<IssueAttachment>()
            .SelectList(list => list
                .Select(a => a.Id).WithAlias(() => _attach.Id)
                .Select(a => a.ProjectId).WithAlias(() => _attach.ProjectId)
                .Select(a => a.IssueId).WithAlias(() => _attach.IssueId)
                .Select(a => a.CommentId).WithAlias(() => _attach.CommentId)
                .Select(a => a.ContentLength).WithAlias(() => _attach.ContentLength)
                .Select(a => a.ContentType).WithAlias(() => _attach.ContentType)
                .Select(a => a.Name).WithAlias(() => _attach.Name)
                .Select(a => a.Created).WithAlias(() => _attach.Created)
                .Select(a => a.Timestamp).WithAlias(() => _attach.Timestamp)
            )
            .Where(a => a.IssueId == issueId && a.CommentId != null && a.CommentId == commentId)
            .TransformUsing(Transformers.AliasToBean<IssueAttachment>())
            .OrderBy(a => a.Id).Asc()
            .List<IssueAttachment>());
        }

        /// <summary>
        /// Issue-level attachments only, meaning rows with a null CommentId, in the same projection
        /// and order as the comment queries.
        /// </summary>
        public List<IssueAttachment> GetIssueAttachments(int issueId)
        {
            List<IssueAttachment> attachments = ToList(Session.QueryOver<IssueAttachment>()
            .SelectList(list => list
                .Select(a => a.Id).WithAlias(() => _attach.Id)
                .Select(a => a.ProjectId).WithAlias(() => _attach.ProjectId)
                .Select(a => a.IssueId).WithAlias(() => _attach.IssueId)
                .Select(a => a.CommentId).WithAlias(() => _attach.CommentId)
                .Select(a => a.ContentLength).WithAlias(() => _attach.ContentLength)
                .Select(a => a.ContentType).WithAlias(() => _attach.ContentType)
                .Select(a => a.Name).WithAlias(() => _attach.Name)
                .Select(a => a.Created).WithAlias(() => _attach.Created)
                .Select(a => a.Timestamp).WithAlias(() => _attach.Timestamp))
            .Where(a => a.IssueId == issueId && a.CommentId == null)
            .TransformUsing((Transformers.AliasToBean<IssueAttachment>()))
            .OrderBy(a => a.Id).Asc()
            .List<IssueAttachment>());

            return Evict(attachments);
        }

        /// <summary>
        /// Same filter and order as GetIssueAttachments, but Future defers execution. The SQL runs
        /// at the first enumeration and is batched with any other pending futures in the session.
        /// The result does not pass through Evict.
        /// </summary>
        public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId)
        {
            var fut1 = Session.QueryOver<IssueAttachment>()
            .SelectList(list => list
                .Select(a => a.Id).WithAlias(() => _attach.Id)
                .Select(a => a.ProjectId).WithAlias(() => _attach.ProjectId)
                .Select(a => a.IssueId).WithAlias(() => _attach.IssueId)
                .Select(a => a.CommentId).WithAlias(() => _attach.CommentId)
                .Select(a => a.ContentLength).WithAlias(() => _attach.ContentLength)
                .Select(a => a.ContentType).WithAlias(() => _attach.ContentType)
                .Select(a => a.Name).WithAlias(() => _attach.Name)
                .Select(a => a.Created).WithAlias(() => _attach.Created)
                .Select(a => a.Timestamp).WithAlias(() => _attach.Timestamp))
            .Where(a => a.IssueId == issueId && a.CommentId == null)
            .TransformUsing((Transformers.AliasToBean<IssueAttachment>()))
            .OrderBy(a => a.Id).Asc()
            .Future<IssueAttachment>();

            return fut1;
        }

        public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId, DateTime asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllIssueAttachmentsLazy(issueId);
        }

        /// <summary>
        /// Batch form for several issues. IssueId is tested with an IN clause, so issueIds [4, 7]
        /// yields the issue-level attachments of both issues, mixed together in one ascending Id
        /// order rather than grouped by issue.
        /// </summary>
        public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(List<int> issueIds)
        {
            var fut1 = Session.QueryOver<IssueAttachment>()
            .SelectList(list => list
                .Select(a => a.Id).WithAlias(() => _attach.Id)
                .Select(a => a.ProjectId).WithAlias(() => _attach.ProjectId)
                .Select(a => a.IssueId).WithAlias(() => _attach.IssueId)
                .Select(a => a.CommentId).WithAlias(() => _attach.CommentId)
                .Select(a => a.ContentLength).WithAlias(() => _attach.ContentLength)
                .Select(a => a.ContentType).WithAlias(() => _attach.ContentType)
                .Select(a => a.Name).WithAlias(() => _attach.Name)
                .Select(a => a.Created).WithAlias(() => _attach.Created)
                .Select(a => a.Timestamp).WithAlias(() => _attach.Timestamp)
            )
            .Where(a => a.CommentId == null)
            .WhereRestrictionOn(a => a.IssueId).IsIn(issueIds)
            .TransformUsing(Transformers.AliasToBean<IssueAttachment>())
            .OrderBy(a => a.Id).Asc()
            .Future<IssueAttachment>();

            return fut1;
        }

        /// <summary>
        /// A null asOf takes the same path as a set value. Both return the current rows.
        /// </summary>
        public IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(List<int> issueIds, DateTime? asOf)
        {
            // Past states come from SQL Server temporal tables; the PostgreSQL schema keeps no history, so asOf is ignored and the current rows are returned.
            return GetAllIssueAttachmentsLazy(issueIds);
        }

        /// <summary>
        /// The override does nothing, so no related entities are handled alongside an attachment.
        /// </summary>
        protected override void EvictRelated(IssueAttachment entity)
        {
        }
    }
}
