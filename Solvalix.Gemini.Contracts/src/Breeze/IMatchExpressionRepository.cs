using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// IMatchExpressionRepository Basic Repository Definition
    /// </summary>
    public interface IMatchExpressionRepository : IRepository<MatchExpression, UserContext>
    {
    }
}
