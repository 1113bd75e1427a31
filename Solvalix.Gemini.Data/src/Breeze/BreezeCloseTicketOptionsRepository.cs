/*
 * Persists BreezeCloseTicketOptions entities through the shared generic repository base, adding no
 * queries of its own; EvictRelated is overridden with an empty body, so evicting one of these
 * entities touches nothing related.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;

namespace Solvalix.Gemini.Data.Breeze
{
    public class BreezeCloseTicketOptionsRepository : Foundation.Data.Repository<BreezeCloseTicketOptions, UserContext>, IBreezeCloseTicketOptionsRepository
    {
        protected override void EvictRelated(BreezeCloseTicketOptions entity)
        {
        }
    }
}
