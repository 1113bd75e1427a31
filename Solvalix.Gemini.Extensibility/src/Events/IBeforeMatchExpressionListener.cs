/*
 * Declares create, update and delete hooks for match expressions, each receiving
 * MatchExpressionEventArgs and returning a MatchExpression instance.
 */
using Solvalix.Gemini.Commons.Breeze;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeMatchExpressionListener : IGeminiListener
    {
        MatchExpression BeforeMatchExpressionCreated(MatchExpressionEventArgs args);

        MatchExpression BeforeMatchExpressionUpdated(MatchExpressionEventArgs args);

        MatchExpression BeforeMatchExpressionDeleted(MatchExpressionEventArgs args);
    }
}
