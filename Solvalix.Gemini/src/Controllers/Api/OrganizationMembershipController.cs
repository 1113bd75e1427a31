/*
 * Lets a global administrator add a user to an organization or remove one, each as one
 * transactional call; both actions check the caller's global-admin flag and report unauthorized
 * before the organization manager is called.
 */
using System.Web.Http;
using System.Web.Mvc;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Managers;

namespace Solvalix.Gemini.Controllers.Api
{
    [ExceptionHandling]
    [OutputCache(Duration = 0, NoStore = false, Location = System.Web.UI.OutputCacheLocation.None)]
    [ValidateInput(false)]
    public class OrganizationMembershipController : BaseApiController
    {
        [Transactionable]
	    [AuthorizeApi]
	    public void Delete(int id, int userId)
	    {
            if(!CurrentUser.IsGlobalAdmin)
            {
            	NotifyUnauthorized("Unauthorized");
            }
            OrganizationManager.DeleteMembership(id, userId, true);
	    }

	    [Transactionable]
	    [AuthorizeApi]
	    public void Join(int id, int userId)
	    {
            if(!CurrentUser.IsGlobalAdmin)
            {
            	NotifyUnauthorized("Unauthorized");
            }
            // The route id becomes the organization id and userId the member, so the new
            // membership links exactly that pair.
            OrganizationManager.CreateMembership(new OrganizationMembership { OrganizationId = id, UserId = userId });
	    }
  	}
}
