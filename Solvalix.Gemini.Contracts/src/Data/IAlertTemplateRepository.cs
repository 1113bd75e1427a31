using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IAlertTemplateRepository Basic Repository Definition
    /// </summary>
    public interface IAlertTemplateRepository : IRepository<AlertTemplate, UserContext>
    {
    }
}
