/*
 * Exposes Web API CRUD endpoints for enquiry queues, each gated on the license summary including
 * Breeze before any data call. Reads, creates and updates go through EnquiryQueueManager. Deletion
 * calls GeminiContext.EnquiryQueues directly.
 */
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Infrastructure.Api;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Mvc;

namespace Solvalix.Gemini.Controllers.Api.Breeze
{
	[ExceptionHandling]
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[ValidateInput(false)]
	public class QueueController : BaseApiController
	{
		// GET: api/Queue
		[AuthorizeApi]
		public List<EnquiryQueue> Get()
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryQueueManager.GetAll();
		}

		// GET: api/Queue/5
		[AuthorizeApi]
		public EnquiryQueue Get(int id)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryQueueManager.Get(id);
		}

		// POST: api/Queue
		[AuthorizeApi]
		public EnquiryQueue Post(EnquiryQueue enquiryQueue)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryQueueManager.Create(enquiryQueue);
		}

		// PUT: api/Queue/5
		[AuthorizeApi]
		public EnquiryQueue Put(EnquiryQueue enquiryQueue)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquiryQueueManager.Update(enquiryQueue);
		}

		// DELETE: api/Queue/5
		[AuthorizeApi]
		public void Delete(int id)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			// This action goes to the data context rather than the manager and returns void. The
			// caller therefore gets no result showing whether a queue with this id existed.
			GeminiContext.EnquiryQueues.Delete(id);
		}
	}
}
