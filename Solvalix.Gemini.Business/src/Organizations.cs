/*
 * Handles Organization records: standard operations come from BaseBusiness, and creating or
 * removing memberships is handed straight to the repository that the base holds.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Data;

namespace Solvalix.Gemini.Business
{
    public class Organizations : BaseBusiness<Organization, IOrganizationRepository, UserContext>, IOrganizations
    {
        public Organizations(IOrganizationRepository repository, UserContext userContext)
            : base(repository, userContext)
        { }

        public OrganizationMembership CreateMembership(OrganizationMembership organizationMembership)
        {
            // The caller gets the repository's returned membership, not necessarily the same
            // object it passed in.
            return Repository.CreateMembership(organizationMembership);
        }

        public void DeleteMembership(OrganizationMembership organizationMembership)
        {
            Repository.DeleteMembership(organizationMembership);
        }

        /// <summary>
        /// Removes a membership by organization id and user id, without needing a loaded membership
        /// object.
        /// </summary>
        public void DeleteMembership(int organizationId, int userId)
        {
            Repository.DeleteMembership(organizationId, userId);
        }
    }
}
