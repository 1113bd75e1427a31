using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IProjectLabelRepository Basic Repository Definition
    /// </summary>
    public interface IProjectLabelRepository : IRepository<ProjectLabel, UserContext>
    {
    }
}
