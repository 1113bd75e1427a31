/*
 * Turns a phone enquiry into Gemini records: the enquiry's EnquiryData JSON is read as
 * PhoneEnquiryData, and then either a new issue is built from its title and description, or its
 * description is added as a comment to the issue the enquiry already names. IssueManager does the
 * storing in both cases.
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
    public class PhoneEnquiryManager : BaseEnquiryManager
    {
		/// <summary>
		/// Reuses the cache, user context and data context of an existing enquiry manager.
		/// </summary>
		public PhoneEnquiryManager(BaseEnquiryManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
		{ }

		public PhoneEnquiryManager(ICacheContainer cache, Gemini.Commons.UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
		{ }

		public override IssueDto GenerateIssue(Enquiry enquiry)
		{
			var issue = new Issue();
			var phoneData = enquiry.EnquiryData.FromJson<PhoneEnquiryData>();

			issue.Title = phoneData.Title;
			issue.Description = phoneData.Description;
			
			var issueDto = IssueManager.Create(issue, true);
			return issueDto;
		}

		public override IssueCommentDto GenerateComment(Enquiry enquiry)
		{
			//if no issue id then wrong issue
			if(enquiry.IssueId == null)
			{
				// A plain Exception is thrown before the JSON is parsed, so nothing is stored for
				// an enquiry without an issue.
				throw new Exception("Unable to apply comment to issue");
			}

			var comment      = new IssueComment();
			var phoneData    = enquiry.EnquiryData.FromJson<PhoneEnquiryData>();

			// The comment text is taken from the phone description, and IssueManager stores the
			// comment and builds the returned dto.
			comment.Comment = phoneData.Description;
			comment.IssueId = enquiry.IssueId.Value;

			var commentDto = IssueManager.IssueCommentCreate(comment); 
			return commentDto;
		}
	}
}
