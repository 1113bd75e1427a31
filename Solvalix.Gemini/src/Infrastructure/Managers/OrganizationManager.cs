/*
 * Manages organizations and their memberships on top of the generic base manager, and returns each
 * entity unchanged as its own DTO. A membership change is written to the organization store, and
 * then Update is called on the organization that was loaded before the change. Deleting an
 * organization first removes every membership, clearing any user's default organization that
 * points to it, and only then deletes the organization itself.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class OrganizationManager : BaseManager<Organization, Organization, IOrganizations, IOrganizationCache>
    {
        public OrganizationManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public OrganizationManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.Organizations, cache.Organizations)
        {
        }

        protected override Organization ConvertInternal(Organization entity)
        {
            return entity;
        }

        public OrganizationMembership CreateMembership(OrganizationMembership organizationMembership)
        {
            // Loaded before the membership is written; this copy is what the Update below saves.
            Organization group = Get(organizationMembership.OrganizationId);
            OrganizationMembership result = GeminiContext.Organizations.CreateMembership(organizationMembership);
            Update(group);

            return result;
        }

        public void DeleteMembership(int organizationId, int userId, bool saveGroup = true)
        {
            Organization group = Get(organizationId);
            GeminiContext.Organizations.DeleteMembership(organizationId, userId);
            Commons.Entity.User user = GeminiContext.Users.Get(userId);

            // A user whose default organization is the one being left has that default set to
            // null, so it no longer names an organization the user is not a member of.
            if (user.DefaultOrganizationId == organizationId)
            {
                user.DefaultOrganizationId = null;
                GeminiContext.Users.Update(user);
            }

            if (saveGroup)
            {
                Update(group);
            }
        }

        private void DeleteAllMembership(int organizationId)
        {
            Organization organization = Get(organizationId);

            // Passing saveGroup false skips the per-member Update, so the single Update below
            // saves the organization once.
            organization.Members.ForEach(m => DeleteMembership(organizationId, m.UserId, false));

            Update(organization);
        }

        public override void Delete(int id)
        {
            //Delete users first, then organization
            DeleteAllMembership(id);

            base.Delete(id);
        }

        public void MoveIssuesToOrganization(int id, int newOrgId)
        {
            // An id of 0 is passed to the store as null.
            if (newOrgId == 0)
            {
                GeminiContext.Issues.MoveOrganization(id, null);
            }
            else
            {
                GeminiContext.Issues.MoveOrganization(id, newOrgId);
            }
        }
    }
}
