using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IProjectTemplateRepository Basic Repository Definition
    /// </summary>
    public interface IProjectTemplateRepository : IRepository<InstalledProjectTemplate, UserContext>
    {
    }
}
