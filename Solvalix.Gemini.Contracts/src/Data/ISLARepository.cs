using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// ISLARepository Basic Repository Definition
    /// </summary>
    public interface ISLARepository : IRepository<SLAData, UserContext>
    {
    }
}
