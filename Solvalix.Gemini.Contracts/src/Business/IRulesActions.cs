using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Rule and action groups.
    /// </summary>
    public interface IRulesActions : IBusiness<RulesActions, UserContext>
    {
    }
}
