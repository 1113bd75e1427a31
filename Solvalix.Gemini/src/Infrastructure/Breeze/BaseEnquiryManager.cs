/*
 * Base class for managers that handle an enquiry through pre-processing, storage and
 * post-processing, with subclasses turning it into issue and comment data. PreProcess and
 * PostProcess each run an ordered list of steps over a ProcessBag that holds the enquiry.
 * SaveEnquiry and UpdateEnquiry store it through GeminiContext.Enquiries. Subclasses supply
 * GenerateIssue and GenerateComment and can use the template helpers and the shared IssueManager.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Gemini.Infrastructure.Managers;
using Solvalix.Gemini.Infrastructure.Managers.Breeze;
using System;
using System.Collections.Generic;
using System.Web;
using System.IdentityModel.Services;
using Solvalix.Gemini.Contracts.Caching;
using Solvalix.Gemini.Contracts.Business;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public abstract class BaseEnquiryManager : BaseManager
    {
        protected IssueManager IssueManager { get; set; }

        /// <summary>
        /// Reuses the cache, user context and Gemini context of an existing manager.
        /// </summary>
        public BaseEnquiryManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public BaseEnquiryManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext) : base(cache, userContext, geminiContext)
        {
            // Built on the same cache and contexts, so issue work runs for the same user as the
            // enquiry.
            IssueManager = new IssueManager(cache, userContext, geminiContext);
        }

        #region Methods

        /// <summary>
        /// Each step gets the bag by ref, so a step may replace it and the next step sees the
        /// replacement. Steps run in list order, and the loop stops after the first step that sets
        /// Abort. An empty list returns a bag holding only the enquiry.
        /// </summary>
        public ProcessBag PreProcess(Enquiry enquiry, List<IEnquiryPreProcess> processes)
        {
            ProcessBag bag = new ProcessBag();
            bag.Enquiry = enquiry;
            foreach (var p in processes)
            {
                p.PreProcessEnquiry(ref bag);
                if (bag.Abort)
                    break;
            }
            return bag;
        }

        public Enquiry SaveEnquiry(Enquiry enquiry)
        {
            // Returns the object Create hands back, not the argument, so callers see any values
            // the store sets.
            enquiry = GeminiContext.Enquiries.Create(enquiry);
            return enquiry;
        }

        public Enquiry UpdateEnquiry(Enquiry enquiry)
        {
            enquiry = GeminiContext.Enquiries.Update(enquiry);
            return enquiry;
        }

        public ProcessBag PostProcess(Enquiry enquiry, List<IEnquiryPostProcess> processes)
        {
            // A fresh bag, so nothing from PreProcess carries over unless it is in the enquiry
            // itself.
            ProcessBag bag = new ProcessBag();
            bag.Enquiry = enquiry;
            foreach (var p in processes)
            {
                p.PostProcessEnquiry(ref bag);
                if (bag.Abort)
                    break;
            }
            return bag;
        }

        public abstract IssueDto GenerateIssue(Enquiry enquiry);        
        public abstract IssueCommentDto GenerateComment(Enquiry enquiry);

        protected string replaceSubject(String inputString, IssueDto issue)
        {
            // Only "{title}" is replaced, with ordinal, case-sensitive matching: "Re: {title}"
            // with title "Printer" gives "Re: Printer".
            inputString = inputString.Replace("{title}", issue.Title);
            return inputString;
        }

        protected string replaceSubject(String inputString, IssueCommentDto comment)
        {
            // No placeholders are handled for comments; the input comes back unchanged.
            return inputString;
        }

        protected string getFromAddress(string emailAddress, string recipient)
        {
            // The split is at the first "@", so anything after a second "@" stays in the domain
            // part.
            var index = emailAddress.IndexOf("@");
            if (index > -1)
            {
                // The template is lowercased before substitution, so "{Username}" also matches,
                // but the inserted parts keep the case of the address. {username} is the text
                // before the "@" and {domain} is the text after it. If there is no "@", the
                // template comes back unchanged and not lowercased.
                recipient = recipient.ToLower()
                    .Replace("{recipient}", emailAddress)
                    .Replace("{username}", emailAddress.Substring(0, index))
                    .Replace("{domain}", emailAddress.Substring(index + 1));
            }
            return recipient;
        }
        #endregion
    }
}
