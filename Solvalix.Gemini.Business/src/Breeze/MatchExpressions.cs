/*
 * Exposes MatchExpression records through the shared BaseBusiness layer; the constructor hands the
 * repository and user context to the base, and nothing else is added.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Breeze;
using Solvalix.Gemini.Contracts.Breeze;

namespace Solvalix.Gemini.Business.Breeze
{
    public class MatchExpressions : BaseBusiness<MatchExpression, IMatchExpressionRepository, UserContext>, IMatchExpressions
    {
        public MatchExpressions(IMatchExpressionRepository repository, UserContext userContext): base(repository, userContext) { }
    }
}
