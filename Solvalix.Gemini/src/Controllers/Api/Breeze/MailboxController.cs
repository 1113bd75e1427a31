/*
 * Exposes Web API endpoints to list, read, create, update and delete enquiry mailboxes, and to
 * page through and update their messages. Every action first checks that the license summary
 * includes Breeze and reports Forbidden if it does not. It then hands the request to
 * EnquiryMailboxManager, which does all data access, and returns the manager's result unchanged.
 * The class attributes apply exception handling, turn off output caching and skip request input
 * validation for every action.
 */
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Infrastructure.Api;
using System.Collections.Generic;
using System.Web.Http;
using OutputCacheAttribute = System.Web.Mvc.OutputCacheAttribute;
using ValidateInputAttribute = System.Web.Mvc.ValidateInputAttribute;

namespace Solvalix.Gemini.Controllers.Api.Breeze
{
	[ExceptionHandling]
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[ValidateInput(false)]
	public class MailboxController : BaseApiController
	{
		// GET: api/Mailbox
		[AuthorizeApi]
		[HttpGet]
		public List<EnquiryMailbox> Get()
		{
			// The license check comes before any manager call, and each action below repeats this
			// same guard.
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryMailboxManager.GetAll();
		}

        [AuthorizeApi]
        [HttpGet]
        public List<MailboxMessage> GetMessages(int MailboxId, int Limit, int Skip)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
            {
                NotifyForbidden("Forbidden");
            }

            // MailboxId, Limit and Skip go to the manager exactly as the query string supplied
            // them. The controller does no range checking, so a zero or negative Limit or Skip
            // reaches the manager as given.
            return EnquiryMailboxManager.GetMessages(MailboxId, Limit, Skip);
        }

        [HttpPost]
        [AuthorizeApi]
        public bool UpdateMessages(List<MailboxMessage> messages)
        {
            if (!GeminiApp.LicenseSummary.HasBreeze())
            {
                NotifyForbidden("Forbidden");
            }

            // The messages list arrives in the POST body and is forwarded whole. The bool returned
            // is decided by EnquiryMailboxManager, not computed here.
            return EnquiryMailboxManager.UpdateMessages(messages);
        }

        // GET: api/Mailbox/5
        [AuthorizeApi]
		public EnquiryMailbox Get(int id)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryMailboxManager.Get(id);
		}

		// POST: api/Mailbox
		[AuthorizeApi]
		public EnquiryMailbox Post(EnquiryMailbox enquiryMailbox)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryMailboxManager.Create(enquiryMailbox);
		}

		// PUT: api/Mailbox/5
		[AuthorizeApi]
		public EnquiryMailbox Put(EnquiryMailbox enquiryMailbox)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryMailboxManager.Update(enquiryMailbox);
		}

		// DELETE: api/Mailbox/5
		[AuthorizeApi]
		public void Delete(int id)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			EnquiryMailboxManager.Delete(id);
		}
	}
}
