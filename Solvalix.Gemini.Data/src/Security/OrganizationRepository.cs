/*
 * Manages organizations and their memberships, using a separate generic repository to save, find
 * and delete OrganizationMembership rows directly. Deleting an organization removes its membership
 * rows and flushes before the organization row is removed. Evicting an organization also evicts
 * each of its loaded memberships from the session.
 */
using System.Collections.Generic;
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.NHibernateExtensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Security
{
	public class OrganizationRepository : Repository<Organization, UserContext>, IOrganizationRepository
	{
        private RepositoryImpl<OrganizationMembership, UserContext>  _membership;

        public OrganizationRepository()
        {
            _membership = new RepositoryImpl<OrganizationMembership, UserContext>(); 
        }

		//evict members
		protected override void EvictRelated(Organization entity)
		{
			var session = Session;

			foreach (OrganizationMembership membership in entity.Members)
			{
				session.Evict(membership);
			}
		}

        public override void Delete(int id)
        {
            ISession session = Session;

            //Delete memberships
            session.Delete("from Solvalix.Gemini.Commons.Entity.Security.OrganizationMembership g where g.OrganizationId = ?", id,
                                    NHibernate.NHibernateUtil.Int32);
            // Flushing sends the membership deletions to the database before the base delete of
            // the organization runs.
            session.Flush();

            base.Delete(id);
            
        }

        public override void Delete(Organization entity)
        {
            Delete(entity.Id);
        }
		
        public override List<Organization> GetAll()
		{
			return FindAll(Order.Asc("Name"));
        }

        public OrganizationMembership CreateMembership(OrganizationMembership organizationMembership)
        {
            return _membership.Save(organizationMembership);
        }

        /// <summary>
        /// Finds every membership for this organization and user pair, ordered by id, and deletes
        /// each one. Duplicates are all removed, and no match does nothing.
        /// </summary>
        public void DeleteMembership(int organizationId, int userId)
		{
			List<OrganizationMembership> organizationMemberships = _membership.FindAll(Order.Asc("Id"), Restrictions.Eq("OrganizationId", organizationId),
					   Restrictions.Eq("UserId", userId));

			foreach (OrganizationMembership g in organizationMemberships)
			{
				DeleteMembership(g);
			}
		}

        public void DeleteMembership(OrganizationMembership organizationMembership)
		{
			// A null membership is ignored.
			if (organizationMembership != null)
			{
				_membership.Delete(organizationMembership);
			}
		}
	}
}
