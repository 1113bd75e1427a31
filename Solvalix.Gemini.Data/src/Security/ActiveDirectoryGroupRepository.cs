/*
 * Deletes an Active Directory group together with its group mapping rows. Both Delete overloads go
 * through the id version, so the mappings are removed first whichever one is called.
 */
using System.Linq;
using Solvalix.Foundation.Data;
using Solvalix.Foundation.Data.NHibernateExtensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Security
{
    public class ActiveDirectoryGroupRepository : Repository<ActiveDirectoryGroup, UserContext>, IActiveDirectoryGroupRepository
    {
        public override void Delete(ActiveDirectoryGroup entity)
        {
            Delete(entity.Id);
        }

        public override void Delete(int id)
        {
            //delete from ActiveDirectoryGroupMapping table
            Session.Delete("from Solvalix.Gemini.Commons.Entity.Security.ActiveDirectoryGroupMapping i where i.ADGroupId= ?", id, NHibernate.NHibernateUtil.Int32);
            base.Delete(id);
        }

        /// <summary>
        /// No related entities are evicted from the session for a group.
        /// </summary>
        protected override void EvictRelated(ActiveDirectoryGroup entity) { }

    }
}
