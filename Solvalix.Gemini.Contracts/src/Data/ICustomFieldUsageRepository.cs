using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// ICustomFieldUsageRepository Basic Repository Definition
    /// </summary>
    public interface ICustomFieldUsageRepository : IRepository<CustomFieldUsage, UserContext>
    {
    }
}
