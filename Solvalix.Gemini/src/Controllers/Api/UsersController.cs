/*
 * Exposes user accounts for administration and for looking up one's own account. Listing,
 * counting, fetching by id, creating, updating and deleting require a global administrator. Lookup
 * by username and listing a user's organizations also allow callers acting on their own account.
 * Every action that returns a UserDto passes it through RemoveSensitiveData with false first.
 * Create, update and delete run in a transaction.
 */
using System.Collections.Generic;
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
    public class UsersController : BaseApiController
    {
        [AuthorizeApi]
        public List<UserDto> Get()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }

            var users = UserManager.RemoveSensitiveData(UserManager.GetAll(), false);

            return users;
        }

	    [AuthorizeApi]
        public List<UserDto> GetActive()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }
            return UserManager.RemoveSensitiveData(UserManager.GetActiveUsers(false, 0), false);
        }

        [AuthorizeApi]
        public int GetActiveUserCount()
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }

            return UserManager.GetActiveUserCount(true);
        }

	    [AuthorizeApi]
        public UserDto Get(int id)
        {
			if(!CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

            return UserManager.RemoveSensitiveData(UserManager.Get(id), false);
        }

		[AuthorizeApi]
		[System.Web.Http.HttpGet]
		public UserDto GetUsername(string username)
		{
			username = username.Replace("!", "\\"); // HTTP VERB = GET replace \ with ! as webapi/iis ignore slahes
			if(!CurrentUser.IsGlobalAdmin && string.Compare(CurrentUser.Entity.Username, username, System.StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return UserManager.RemoveSensitiveData(UserManager.Get(username), false);
		}

		[AuthorizeApi]
		[System.Web.Http.HttpPost]
		public UserDto WindowsUsername([FromBody]string username)
		{
			// The name comes from the request body, yet the same ! to backslash replacement is
			// applied, so both lookups accept names in the same form. A null body makes Replace
			// throw a NullReferenceException.
			username = username.Replace("!", "\\");
			if(!CurrentUser.IsGlobalAdmin && string.Compare(CurrentUser.Entity.Username, username, System.StringComparison.InvariantCultureIgnoreCase) != 0)
			{
				NotifyUnauthorized("Unauthorized");
			}

			return UserManager.RemoveSensitiveData(UserManager.Get(username), false);
		}

        [AuthorizeApi]
        [Transactionable]
        public UserDto Post(User User)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }
            return UserManager.RemoveSensitiveData(UserManager.Create(User), false);
        }

        [AuthorizeApi]
        [Transactionable]
        public UserDto Put(User User)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }
            return UserManager.RemoveSensitiveData(UserManager.Update(User), false);
        }

        [System.Web.Http.HttpDelete]
        [AuthorizeApi]
        [Transactionable]
        public void Delete(int id)
        {
            if (!CurrentUser.IsGlobalAdmin)
            {
                NotifyUnauthorized("Unauthorized");
            }

            UserManager.Delete(id);
        }

		[System.Web.Http.HttpGet]
		[AuthorizeApi]
		public List<Organization> GetOrganizations(int id)
		{
			// A caller may list the organizations of their own user id; any other id needs global
			// admin.
			if(CurrentUser.Entity.Id != id && !CurrentUser.IsGlobalAdmin)
			{
				NotifyUnauthorized("Unauthorized");
			}

			var user = UserManager.Get(id);

			var organizations = new List<Organization>();

			// An unknown user id yields an empty list rather than an error.
			if(user == null)
			{
				return organizations;
			}

			foreach(var organization in user.Organizations)
			{
				var org = new Organization(organization);

				// Each returned organization gets a fresh Members_Persist list holding only the
				// requested user's membership. This means the response names no member other than
				// this user there.
				org.Members_Persist = new List<OrganizationMembership>();
				org.Members_Persist.Add(new OrganizationMembership { OrganizationId = org.Id, UserId = id });

				organizations.Add(org);
			}

			return organizations;
		}
    }
}
