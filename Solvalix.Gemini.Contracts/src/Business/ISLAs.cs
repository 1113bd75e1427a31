using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Service level agreements.
    /// </summary>
    public interface ISLAs : IBusiness<SLAData, UserContext>
    {
    }
}
