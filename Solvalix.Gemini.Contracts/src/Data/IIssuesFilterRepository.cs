using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Data
{
    /// <summary>
    /// IIssuesFilterRepository Basic Repository Definition
    /// </summary>
    public interface IIssuesFilterRepository : IRepository<IssuesFilter, UserContext>
    {
    }
}
