/*
 * Turns a website enquiry into Gemini records: EnquiryData is parsed as WebsiteEnquiryData JSON,
 * and either a new issue takes its Title and MessageBody, or MessageBody alone becomes a comment
 * on the issue the enquiry already points to. IssueManager stores both.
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
    public class WebsiteEnquiryManager : BaseEnquiryManager
    {
		/// <summary>
		/// Builds this manager on the same cache, user context and data context as another enquiry
		/// manager.
		/// </summary>
		public WebsiteEnquiryManager(BaseEnquiryManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
		{ }

		public WebsiteEnquiryManager(ICacheContainer cache, Gemini.Commons.UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
		{ }

		public override IssueDto GenerateIssue(Enquiry enquiry)
		{
			var issue         = new Issue();
			var websiteData   = enquiry.EnquiryData.FromJson<WebsiteEnquiryData>();
			
			issue.Title       = websiteData.Title;
			issue.Description = websiteData.MessageBody;
			
			var issueDto = IssueManager.Create(issue, true);
			return issueDto;
		}

		public override IssueCommentDto GenerateComment(Enquiry enquiry)
		{
			//if no issue id then wrong issue
			if(enquiry.IssueId == null)
			{
				// Raised before parsing, so an enquiry lacking IssueId leaves no partial comment
				// behind.
				throw new Exception("Unable to apply comment to issue");
			}

			var comment      = new IssueComment();
			var websiteData   = enquiry.EnquiryData.FromJson<WebsiteEnquiryData>();

			// Only the message body is used for the comment, and IssueManager stores it and builds
			// the returned dto.
			comment.IssueId = enquiry.IssueId.Value;
			comment.Comment = websiteData.MessageBody;

			var commentDto = IssueManager.IssueCommentCreate(comment); 
			return commentDto;
		}
	}
}
