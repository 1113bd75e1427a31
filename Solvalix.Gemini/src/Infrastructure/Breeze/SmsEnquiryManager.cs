/*
 * Turns an SMS enquiry into Gemini records by reading the enquiry's EnquiryData JSON as
 * SmsEnquiryData. GenerateIssue creates a new issue, and GenerateComment adds a comment to the
 * issue named by the enquiry, both through IssueManager.
 */
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Infrastructure.Managers;
using System;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public class SmsEnquiryManager : BaseEnquiryManager
    {
		/// <summary>
		/// Copies the cache, user context and data context from another enquiry manager.
		/// </summary>
		public SmsEnquiryManager(BaseEnquiryManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
		{ }

		public SmsEnquiryManager(ICacheContainer cache, Gemini.Commons.UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
		{ }

		public override IssueDto GenerateIssue(Enquiry enquiry)
		{
			var issue = new Issue();
			var smsData = enquiry.EnquiryData.FromJson<SmsEnquiryData>();

			// The one Message value fills both title and description, so the issue title is as
			// long as the SMS text.
			issue.Title = smsData.Message;
			issue.Description = smsData.Message;
			
			var issueDto = IssueManager.Create(issue, true);
			return issueDto;
		}

		public override IssueCommentDto GenerateComment(Enquiry enquiry)
		{
			//if no issue id then wrong issue
			if(enquiry.IssueId == null)
			{
				// Thrown before the JSON is read, so an enquiry with no IssueId stores nothing.
				throw new Exception("Unable to apply comment to issue");
			}

			var comment      = new IssueComment();
			var smsData = enquiry.EnquiryData.FromJson<SmsEnquiryData>();
			
			// The comment text is the SMS message, and IssueManager stores the comment and builds
			// the returned dto.
			comment.Comment = smsData.Message;
			comment.IssueId = enquiry.IssueId.Value;

			var commentDto = IssueManager.IssueCommentCreate(comment); 
			return commentDto;
		}
	}
}
