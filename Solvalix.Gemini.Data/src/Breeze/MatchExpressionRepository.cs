/*
 * Gives MatchExpression entities the operations of the generic repository, adding no queries of
 * its own and evicting nothing related.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;
using Solvalix.Foundation.Data;
using Solvalix.Gemini.Contracts.Data;
using NHibernate;
using NHibernate.Transform;
using NHibernate.Criterion;

namespace Solvalix.Gemini.Data.Breeze
{
    public class MatchExpressionRepository : Foundation.Data.Repository<MatchExpression, UserContext>, IMatchExpressionRepository
    {
        protected override void EvictRelated(MatchExpression entity)
        {
        }
    }
}
