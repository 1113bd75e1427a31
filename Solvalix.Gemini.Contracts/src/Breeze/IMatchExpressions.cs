using Solvalix.Foundation.Contracts;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Contracts.Breeze
{
    /// <summary>
    /// Expressions that route incoming mail.
    /// </summary>
    public interface IMatchExpressions : IBusiness<MatchExpression, UserContext>
    {
    }
}
