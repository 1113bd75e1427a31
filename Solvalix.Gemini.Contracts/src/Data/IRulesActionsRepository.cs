using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IRulesActionsRepository Basic Repository Definition
    /// </summary>
    public interface IRulesActionsRepository : IRepository<RulesActions, UserContext>
    {
    }
}
