/*
 * Caches RulesActions entities loaded through IRulesActions with the base read-through logic; the
 * "RULEACTION_" prefix puts the full list under "RULEACTION_All".
 */
using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;


namespace Solvalix.Gemini.Caching
{
    public class RulesActionsCache : BaseCache<RulesActions, IRulesActions>, IRulesActionsCache
    {
        public RulesActionsCache(ICacheManager cacheManager, IRulesActions business)
            : base(cacheManager, business)
        {

        }

        public override string CacheKey
        {
            get { return "RULEACTION_"; }
        }
    }
}
