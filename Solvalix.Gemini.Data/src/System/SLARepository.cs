/*
 * Stores SLA records through the generic base repository and lists them sorted ascending by
 * Sequence. Deleting an SLA first removes every rules-and-actions row whose SLAId matches its Id,
 * and then deletes the SLA itself. EvictRelated is empty.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.System
{
    public class SLARepository : Repository<SLAData, UserContext>, ISLARepository
    {
        #region Overrides of Repository<SLAData,UserContext>

        public override List<SLAData> GetAll()
        {
            return FindAll(Order.Asc("Sequence"));
        }

        public override void Delete(int id)
        {
            Delete(Get(id));
        }

        public override void Delete(SLAData entity)
        {
            // A null entity, including a lookup from Delete(int) that finds nothing, is ignored
            // without error.
            if (entity == null)
            {
                return;
            }

            Session.Delete("from Solvalix.Gemini.Commons.Entity.SLA.RulesActions r where r.SLAId=?", entity.Id, NHibernate.NHibernateUtil.Int32);

            base.Delete(entity);
        }

        protected override void EvictRelated(SLAData entity)
        {
        }
        #endregion
    }
}
