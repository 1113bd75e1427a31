using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Contracts.Business
{
    /// <summary>
    /// Saved item filters.
    /// </summary>
    public interface IIssuesFilters : IBusiness<IssuesFilter, UserContext>
    {
    }
}
