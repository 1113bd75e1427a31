/*
 * Checks that RulesActionsModel builds ActionParameters with one entry per action, in the actions'
 * order. A workflow action gives its parameter as is, an attribute action with a name and a value
 * gives "Status to Closed", and a notification gives its parameter. The workflow entry at the
 * front therefore shifts none of the other entries out of place.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity.SLA;
using Solvalix.Gemini.Models.Admin;
using Gemini.Tests.Web;
using Xunit;

namespace Gemini.Tests.Models
{
    /// <summary>
    /// The rules table shows each action with the summary at the action's own place in ActionParameters.
    /// </summary>
    public class RulesActionsModelTests : ManagerTests
    {
        [Fact]
        public void Each_action_of_a_rule_set_with_a_workflow_action_keeps_its_own_summary()
        {
            var rule = new RulesActions
            {
                Id = 7,
                Rules = new List<Rule>(),
                Actions = new List<Action>
                {
                    new Action { Type = Action.ActionType.ExecuteWorkflow, Parameters = new List<string> { "Flow" } },
                    new Action { Type = Action.ActionType.Attribute, Parameters = new List<string> { "Status", "Closed" } },
                    new Action { Type = Action.ActionType.SendNotification, Parameters = new List<string> { "Reporter" } }
                }
            };

            Assert.Equal(new List<string> { "Flow", "Status to Closed", "Reporter" }, new RulesActionsModel(rule).ActionParameters);
        }
    }
}
