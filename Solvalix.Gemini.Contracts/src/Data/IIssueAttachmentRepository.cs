/*
 * Declares reads of attachments for an issue and for its comments. Each comes as an eager List or
 * a lazy IEnumerable, with point-in-time overloads taking asOf and a batch overload over many
 * issue ids.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IIssueAttachmentRepository : IRepository<IssueAttachment, UserContext>
	{
		List<IssueAttachment> GetIssueAttachments(int issueId);
		IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId);
		IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(int issueId, DateTime asOf);
		/// <summary>
		/// The list parameter is named issueId but carries many ids, and asOf is nullable here.
		/// </summary>
		IEnumerable<IssueAttachment> GetAllIssueAttachmentsLazy(List<int> issueId, DateTime? asOf);		
		List<IssueAttachment> GetCommentAttachment(int issueId, int commentId);
		List<IssueAttachment> GetCommentAttachment(int issueId);
		List<IssueAttachment> GetCommentAttachment(int issueId, DateTime asOf);
		/// <summary>
		/// Deletes by comment id alone, with no issue id.
		/// </summary>
		void DeleteCommentAttachment(int commentId);
	}		
}
