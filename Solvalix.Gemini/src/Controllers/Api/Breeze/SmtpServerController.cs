/*
 * Exposes Web API CRUD endpoints for EnquirySmtpServer records. Each action checks that the
 * license summary includes Breeze, then delegates to EnquirySmtpServerManager and returns its
 * result.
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
	public class SmtpServerController : BaseApiController
	{
		// GET: api/SmtpServer
		[AuthorizeApi]
		public List<EnquirySmtpServer> Get()
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquirySmtpServerManager.GetAll();
		}

		// GET: api/SmtpServer/5
		[AuthorizeApi]
		public EnquirySmtpServer Get(int id)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquirySmtpServerManager.Get(id);
		}

		// POST: api/SmtpServer
		[AuthorizeApi]
		public EnquirySmtpServer Post(EnquirySmtpServer enquirySmtpServer)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquirySmtpServerManager.Create(enquirySmtpServer);
		}

		// PUT: api/SmtpServer/5
		[AuthorizeApi]
		public EnquirySmtpServer Put(EnquirySmtpServer enquirySmtpServer)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			return EnquirySmtpServerManager.Update(enquirySmtpServer);
		}

		// DELETE: api/SmtpServer/5
		[AuthorizeApi]
		public void Delete(int id)
		{
			if (!GeminiApp.LicenseSummary.HasBreeze())
			{
				NotifyForbidden("Forbidden");
			}

			// The id comes from the route and is passed straight to the manager. No lookup is made
			// first, so nothing here distinguishes an existing id from a missing one.
			EnquirySmtpServerManager.Delete(id);
		}
	}
}
