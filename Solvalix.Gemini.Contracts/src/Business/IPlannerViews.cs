using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Saved planner views.
    /// </summary>
    public interface IPlannerViews : IBusiness<PlannerView, UserContext>
    {
    }
}
