/*
 * Declares create, update and delete hooks for rules and actions, each taking
 * RulesActionsEventArgs and returning a RulesActions value.
 */
using Solvalix.Gemini.Commons.Entity.SLA;

namespace Solvalix.Gemini.Extensibility.Events
{
    public interface IBeforeRulesActionsListener : IGeminiListener
    {
        RulesActions BeforeRulesActionsCreated(RulesActionsEventArgs args);

        RulesActions BeforeRulesActionsUpdated(RulesActionsEventArgs args);

        RulesActions BeforeRulesActionsDeleted(RulesActionsEventArgs args);
    }
}
