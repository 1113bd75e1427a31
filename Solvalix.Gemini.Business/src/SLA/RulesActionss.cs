using Solvalix.Foundation.Business;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Business.SLA
{
    /// <summary>
    /// Business layer over rule and action groups; all operations come from BaseBusiness.
    /// </summary>
    public class RulesActionss : BaseBusiness<RulesActions, IRulesActionsRepository, UserContext>, IRulesActions
    {
        public RulesActionss(IRulesActionsRepository repository, UserContext userContext)
            : base(repository, userContext)
        { }
    }
}
