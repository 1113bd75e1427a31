/*
 * Stores PlannerView entities through the generic Repository base; GetAll lists them with the
 * highest Id first, and no related entities are evicted with a view.
 */
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace Solvalix.Gemini.Data.System
{
    public class PlannerViewRepository : Repository<PlannerView, UserContext>, IPlannerViewRepository
    {
        public override List<PlannerView> GetAll()
        {
            return FindAll(Order.Desc("Id"));
        }

        protected override void EvictRelated(PlannerView entity)
        {

        }
    }
}
