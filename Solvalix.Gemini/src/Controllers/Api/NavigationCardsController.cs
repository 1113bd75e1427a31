/*
 * Exposes Web API endpoints for navigation cards, with access decided by ownership. A user may act
 * on cards whose UserId equals their own id, and a global admin may act on any card. A card with a
 * null UserId counts as unowned, so only global admins may read, create, change or delete it. Each
 * action loads or receives the card, runs the ownership test and then calls
 * NavigationCardsManager.
 */
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Api;
using System.Collections.Generic;
using System.Web.Http;
using OutputCacheAttribute = System.Web.Mvc.OutputCacheAttribute;
using ValidateInputAttribute = System.Web.Mvc.ValidateInputAttribute;

namespace Solvalix.Gemini.Controllers.Api
{
	[ExceptionHandling]
	[OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
	[ValidateInput(false)]
	public class NavigationCardsController : BaseApiController
	{
		// GET: api/NavigationCards/5
		[AuthorizeApi]
		[HttpGet]
		public List<NavigationCard> GetByUser(int userId)
		{
			// Non-admins may list only their own cards. If the current user is 7, a request for
			// userId 7 passes and a request for userId 8 is refused.
			if (userId != CurrentUser.Entity.Id && !CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return NavigationCardsManager.GetUser(userId, true);
		}

		// GET: api/NavigationCards/5
		[AuthorizeApi]
		[HttpGet]
		public NavigationCard Get(int id)
		{
			var entity = NavigationCardsManager.Get(id);

			if (entity == null)
			{
				NotifyNotFound("Not Found");
			}
			if ((entity.UserId != CurrentUser.Entity.Id || entity.UserId == null) && !CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return entity;
		}

		// POST: api/NavigationCards
		[AuthorizeApi]
		[Transactionable]
		[HttpPost]
		public NavigationCard Post(NavigationCard entity)
		{
			// Id is reset to 0 so the posted card is always handled as new, whatever id the client
			// sent.
			entity.Id = 0;

			if ((entity.UserId != CurrentUser.Entity.Id || entity.UserId == null) && !CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return NavigationCardsManager.Create(entity, true, false);
		}

		// PUT: api/NavigationCards/5
		[AuthorizeApi]
		[Transactionable]
		public NavigationCard Put(NavigationCard entity)
		{
			var existing = NavigationCardsManager.Get(entity.Id);

			if (existing == null)
			{
				NotifyNotFound("Not Found");
			}
			// Both the stored owner and the submitted owner must be the current user. This stops a
			// non-admin from editing another user's card, and also from handing their own card to
			// someone else by changing UserId in the payload.
			if ((entity.UserId != CurrentUser.Entity.Id || entity.UserId == null || existing.UserId != CurrentUser.Entity.Id) && !CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return NavigationCardsManager.Update(entity, true, true);
		}

		// DELETE: api/NavigationCards/5
		[Transactionable]
		[AuthorizeApi]
		public void Delete(int id)
		{
			var entity = NavigationCardsManager.Get(id);

			// Ownership is judged on the stored card loaded by id, not on anything the client
			// sends.
			if ((entity.UserId != CurrentUser.Entity.Id || entity.UserId == null) && !CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			NavigationCardsManager.Delete(id);
		}
	}
}
