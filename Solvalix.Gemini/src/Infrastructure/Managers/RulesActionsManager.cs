/*
 * Manages rule actions and returns each entity unchanged as its own DTO. A new action whose
 * sequence the caller left at 0 is given the next sequence number.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Contracts.Caching;
using System.Linq;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class RulesActionsManager : BaseManager<RulesActions, RulesActions, IRulesActions, IRulesActionsCache>
    {
        public RulesActionsManager(BaseManager manager)
            : this(manager.Cache, manager.UserContext, manager.GeminiContext)
        {
        }

        public RulesActionsManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext)
            : base(cache, userContext, geminiContext, geminiContext.RulesActions, cache.RulesActions)
        {
        }

        protected override RulesActions ConvertInternal(RulesActions entity)
        {
            return entity;
        }
		
        public override RulesActions Create(RulesActions entity)
        {
            // A sequence of 0 becomes one more than the highest existing sequence. For example,
            // existing sequences 1, 4 and 2 give 5. With no existing actions the sequence stays 0.
            if (entity.Sequence == 0)
            {
                var rulesActionss = GetAll();

                if (rulesActionss.Count > 0)
                {
                    entity.Sequence = rulesActionss.Max(s => s.Sequence) + 1;
                }
            }

            return base.Create(entity);
        }
    }
}
