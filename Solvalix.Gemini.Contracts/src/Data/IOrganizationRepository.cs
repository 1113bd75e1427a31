/*
 * Declares organization storage plus membership handling. Create returns an
 * OrganizationMembership, and delete takes either organization and user ids or the membership
 * entity.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Data
{
	public interface IOrganizationRepository : IRepository<Organization, UserContext>
	{
		OrganizationMembership CreateMembership(OrganizationMembership organizationMembership);
		void DeleteMembership(int organizationId, int userId);
		void DeleteMembership(OrganizationMembership membership);
	}
}
