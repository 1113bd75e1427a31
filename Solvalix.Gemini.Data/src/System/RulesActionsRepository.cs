/*
 * Stores rules-and-actions records through the generic base repository. It overrides only the
 * listing, so GetAll returns them sorted ascending by Sequence, and EvictRelated is left empty.
 */
using System.Collections.Generic;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Data;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.System
{
    public class RulesActionsRepository : Repository<RulesActions, UserContext>, IRulesActionsRepository
    {
        public override List<RulesActions> GetAll()
        {
            return FindAll(Order.Asc("Sequence"));
        }

        protected override void EvictRelated(RulesActions entity)
        {
        }
    }
}
