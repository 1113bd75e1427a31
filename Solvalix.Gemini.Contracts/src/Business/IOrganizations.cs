/*
 * Declares the organization contract on IBusiness with membership operations. Creation takes and
 * returns an OrganizationMembership, while deletion is keyed by organization id and user id.
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IOrganizations : IBusiness<Organization, UserContext>
    {
        OrganizationMembership CreateMembership(OrganizationMembership organizationMembership);

        void DeleteMembership(int organizationId, int userId);
    }
}
