using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IPlannerViewRepository Basic Repository Definition
    /// </summary>
    public interface IPlannerViewRepository : IRepository<PlannerView, UserContext>
    {
    }
}
